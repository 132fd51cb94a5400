/*
 * Parsing rules for one postal service, read by TrackNumber.ParseHTML: the request URL, a regular
 * expression whose matches become records, and group numbers that pick out the date and the text.
 */
using System.Xml.XPath;

namespace LibTracker
{
	/// <summary>
	/// Класс служит для хранения информации о том, как необходимо разбирать HTML данные с того или иного почтового сервиса
	/// </summary>
	public class PostServiceInfo
	{

		public int? Id
		{
			get;
			set;
		}

		public int CountryID
		{
			get;
			set;
		}
		public string Sid
		{
			get;
			set;
		}
		public string Name
		{
			get;
			set;
		}

		public int? Auto
		{
			get;
			set;
		}
		public string Lang
		{
			get;
			set;
		}
		public string Mask
		{
			get;
			set;
		}
		public string Preparse
		{
			get;
			set;
		}
		public string Url
		{
			get;
			set;
		}
		public string ViewUrl
		{
			get;
			set;
		}
		public int? Post
		{
			get;
			set;
		}

		/// <summary>
		/// When non-empty, this becomes the query after Url and "?", with [TRACKNO] replaced by the
		/// track number.
		/// </summary>
		public string Postflds
		{
			get;
			set;
		}

		public string Fail
		{
			get;
			set;
		}
		public string Done
		{
			get;
			set;
		}
		public string InfoPre
		{
			get;
			set;
		}
		public string Info
		{
			get;
			set;
		}
		/// <summary>
		/// One group number, or semicolon-ended group numbers such as "1;3;" whose values are
		/// joined with spaces.
		/// </summary>
		public string InfoSes
		{
			get;
			set;
		}
		public string DateSe
		{
			get;
			set;
		}
		public string DateFmt
		{
			get;
			set;
		}
		public string DateDlm
		{
			get;
			set;
		}
		public string TimeSe
		{
			get;
			set;
		}
		public string TimeFmt
		{
			get;
			set;
		}
		public string TimeDdlm
		{
			get;
			set;
		}
		public string HDRS
		{
			get;
			set;
		}


	}
}
