/*
 * One tracking event found on a postal service page, with the service and country it belongs to.
 */
using System;

namespace LibTracker
{
	public class PostRecord
	{
		public DateTime Date
		{
			get;
			set;
		}

		public int PostServiceId
		{
			get;
			set;
		}

		public string PostServiceName
		{
			get;
			set;
		}

		public string Record
		{
			get;
			set;
		}

		public int CountryId
		{
			get;
			set;
		}

		public string CountryName
		{
			get;
			set;
		}
	}
}
