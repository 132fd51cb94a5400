/*
 * Pairs a track number with all records found for it.
 */
using System.Collections.Generic;

namespace LibTracker
{
	public class ResultRequestFromPostService
	{
		public string TrackNumber {
			get;
			set;
		}

		public IList<PostRecord> Records {
			get;
			set;
		}
	}
}
