using System.Linq;
using System.Xml.Linq;

namespace LibTracker
{
    /// <summary>
    /// Queries postal services for a track number taken through DataSource.
    /// </summary>
    internal interface ITrackNumber
    {
        IPostDataSet DataSource { get; set; }

        // Gets the records from the postal services that respond on the track number
        ResultRequestFromPostService GetRecordsFromPostServices();

        /// <summary>
        /// Returns the same records as XML.
        /// </summary>
        XDocument GetXmlRecordsFromPostServices();
    }
}
