using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Diagnostics;
using System.Threading;

namespace LibTracker
{
    /// <summary>
    /// Reads postal services from an XML document and selects them by track number pattern and
    /// destination country.
    /// </summary>
    internal class XMLDataSet : IPostDataSet
    {
        public string XMLFile { get; protected set; }
        public string TrackNumber { get; protected set; }
        public string CountryDestanationID { get; protected set; }

        public XMLDataSet(string aTrackNumber, string aCountryDestanationID, string PathXml)
        {
            TrackNumber = aTrackNumber;
            CountryDestanationID = aCountryDestanationID;
            // The PathXml argument is not used; the service list always comes from the embedded
            // "services" resource.
            this.XMLFile = LibTracker.Properties.Resources.services;
        }

        // Determines list of postal services that respond on the specifed number of shipping objects 
        // by testing for matching between the number of the incoming shipping object and the shipping object validation string from xml file
        // After check for maching starts the another test.
        // The list also contains all services whose country code equals the specifed country destination code.
        public IEnumerable<PostServiceInfo> GetPostServices()
        {
            // Parses the whole resource on every call; a missing "trackchecker.services" or
            // "servlst" element throws NullReferenceException.
            XDocument xDoc = XDocument.Parse(XMLFile);
            
            // from the services xml take "trackchecker.services"-element, then take all elements of its "servlst"-element
            IEnumerable<XElement> services = xDoc.Element("trackchecker.services").Element("servlst").Elements();

            // first get postal services sets = from collection "services" filter = all postal services that match 
            // to the validation regex formula matching to the current track number
            IEnumerable<XElement> filterMask = services.Where(e =>
            {
                string trackNumberReg = (e.Attribute("mask") != null) ? e.Attribute("mask").Value : String.Empty;
                MatchCollection matchesForReg;

                try
                {
                    // An empty mask (attribute absent) matches every number, so a service without
                    // a mask is always selected here.
                    matchesForReg = Regex.Matches(TrackNumber, trackNumberReg);
                    return matchesForReg.Count > 0;
                }
                catch (Exception ex)
                {
                    // An invalid mask pattern throws from Regex.Matches; the service is skipped
                    // instead of aborting the whole query.
                    Debug.WriteLine(@"Поток {0}: Метод GetPostServices: {1}", Thread.CurrentThread.GetHashCode(), ex.Message);
                }
                return false;
            });
            #region details
            //  then from all services 
            // get particular for country destantion services = attribute "countryid" == <code of country destantion>
            #endregion
            IList<PostServiceInfo> l_filterMask = ServicesInfoInList(filterMask);


            // Reassigning filterMask is safe because the mask query was already materialized
            // into l_filterMask and Except keeps the mask query it was given; both are lazy until
            // enumerated. Services that the mask already picked are left out here.
            filterMask = services.Except(filterMask).Where(e =>
            {
                string countryId = (e.Attribute("countryid") != null) ? e.Attribute("countryid").Value : String.Empty;

                // Ordinal, case-sensitive string comparison: "7" and "07" do not match. A null
                // CountryDestanationID throws here.
                return countryId.Equals(CountryDestanationID);
            });

            IList<PostServiceInfo> l_filterCountryId = ServicesInfoInList(filterMask);

            // A service matching both the mask and the country appears once, among the mask's.
            return l_filterMask.Concat(l_filterCountryId);


        }

        // In-depth XML analysis = reads all attributes of each service element from xml 
        // fill them to container = List<PostServiceInfo>
        private IList<PostServiceInfo> ServicesInfoInList(IEnumerable<XElement> aActiveServices)
        {
            IList<PostServiceInfo> ret = new List<PostServiceInfo>();
            foreach (var servelement in aActiveServices)
            {
                PostServiceInfo psi = new PostServiceInfo();
                // Numeric attributes must parse as int or int.Parse throws and the whole call
                // fails; an absent attribute yields -1, e.g. no "post" gives Post = -1.
                psi.Id = (servelement.Attribute("id") != null) ? int.Parse(servelement.Attribute("id").Value) : -1;
                psi.CountryID = (servelement.Attribute("countryid") != null) ? int.Parse(servelement.Attribute("countryid").Value) : -1;
                psi.Sid = (servelement.Attribute("sid") != null) ? servelement.Attribute("sid").Value : String.Empty;
                psi.Name = (servelement.Attribute("name") != null) ? servelement.Attribute("name").Value : String.Empty;
                psi.Auto = (servelement.Attribute("auto") != null) ? int.Parse(servelement.Attribute("auto").Value) : -1;
                psi.Lang = (servelement.Attribute("lang") != null) ? servelement.Attribute("lang").Value : String.Empty;
                psi.Mask = (servelement.Attribute("mask") != null) ? servelement.Attribute("mask").Value : String.Empty;
                psi.Preparse = (servelement.Attribute("preparse") != null) ? servelement.Attribute("preparse").Value : String.Empty;
                psi.Url = (servelement.Attribute("url") != null) ? servelement.Attribute("url").Value : String.Empty;
                psi.ViewUrl = (servelement.Attribute("viewurl") != null) ? servelement.Attribute("viewurl").Value : String.Empty;
                psi.Post = (servelement.Attribute("post") != null) ? int.Parse(servelement.Attribute("post").Value) : -1;
                psi.Postflds = (servelement.Attribute("postflds") != null) ? servelement.Attribute("postflds").Value : String.Empty;
                psi.Fail = (servelement.Attribute("fail") != null) ? servelement.Attribute("fail").Value : String.Empty;
                psi.Done = (servelement.Attribute("done") != null) ? servelement.Attribute("done").Value : String.Empty;
                psi.InfoPre = (servelement.Attribute("infopre") != null) ? servelement.Attribute("infopre").Value : String.Empty;
                psi.Info = (servelement.Attribute("info") != null) ? servelement.Attribute("info").Value : String.Empty;
                psi.InfoSes = (servelement.Attribute("info_ses") != null) ? servelement.Attribute("info_ses").Value : String.Empty;
                psi.DateSe = (servelement.Attribute("date_se") != null) ? servelement.Attribute("date_se").Value : String.Empty;
                psi.DateFmt = (servelement.Attribute("date_fmt") != null) ? servelement.Attribute("date_fmt").Value : String.Empty;
                psi.DateDlm = (servelement.Attribute("date_dlm") != null) ? servelement.Attribute("date_dlm").Value : String.Empty;
                psi.TimeSe = (servelement.Attribute("time_se") != null) ? servelement.Attribute("time_se").Value : String.Empty;
                psi.TimeFmt = (servelement.Attribute("time_fmt") != null) ? servelement.Attribute("time_fmt").Value : String.Empty;
                // The "time_dlm" attribute goes into TimeDdlm as the property is named.
                psi.TimeDdlm = (servelement.Attribute("time_dlm") != null) ? servelement.Attribute("time_dlm").Value : String.Empty;
                psi.HDRS = (servelement.Attribute("hdrs") != null) ? servelement.Attribute("hdrs").Value : String.Empty;

                ret.Add(psi);
            }

            return ret;
        }
    }
}
