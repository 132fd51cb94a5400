/*
 * Input pair: a track number and its destination country ID.
 */
namespace LibTracker
{
	public class DataInput
	{
		public string TrackNumber {
			get;
			set;
		}

		public int CountryDestanationID {
			get;
			set;
		}
	}
}
