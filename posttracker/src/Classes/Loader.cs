/*
 * Supplies tracking data to pages from three sources: a Web API at the address in the apiUrl app
 * setting, the LibTracker library for guest lookups, and a static in-memory XML document keyed by
 * user ID. AddNewDataInDB appends to that document and GetTrackNumbersInfo reads it back, both
 * using the TrackNumber, Number, UserID, Records and Record layout with Data, Event and
 * PostService attributes. Library results and XML nodes are both mapped into TrackNumbers objects
 * holding lists of Record. The user ID for stored entries comes from the membership user of the
 * current request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Xml.Linq;
using System.Web;
using System.Web.Security;

using System.Web.Configuration;

namespace posttracker.Classes
{
    public class Loader
    {
        /// <summary>
        /// Static and private, so one document is shared by all requests and users for the life of
        /// the app domain. It starts with one seed entry for UserID 1 that has five records.
        /// Nothing in this class writes it elsewhere, so additions exist only in memory.
        /// </summary>
        private static XDocument _xDoc = new XDocument(new[]
             {
                 new XElement("TrackNumbers",
                      new XElement("TrackNumber",
                           new XElement("Number", "rf094887335sg"),
                           new XElement("UserID", "1"),
                               new XElement("Records",
                           new XElement("Record",
                                new XAttribute("Data", "2012-07-13"),
                                new XAttribute("Event", "Получение отправления в учреждение обмена, исход"),
                                new XAttribute("PostService", "SINGAPORE S05")),
                           new XElement("Record",
                                new XAttribute("Data", "2012-07-13"),
                                new XAttribute("Event", "Отправка отправления из учреждения обмена"),
                                new XAttribute("PostService", "SINGAPORE S05")),
                           new XElement("Record",
                                new XAttribute("Data", "2012-08-01"),
                                new XAttribute("Event", "Получение отправления в учреждение обмена, вход"),
                                new XAttribute("PostService", "MINSK PI 2")),
                           new XElement("Record",
                                new XAttribute("Data", "2012-08-02"),
                                new XAttribute("Event", "Передача отправления таможне, вход"),
                                new XAttribute("PostService", "MINSK PI 2")),
                           new XElement("Record",
                                new XAttribute("Data", "2012-08-06"),
                                new XAttribute("Event", "Запись информации таможни об отправлении, вход"),
                                new XAttribute("PostService", "MINSK PI 2"))))
                  )
             });

        public async void getDataAsync()
        {
            var client = new HttpClient();
            client.BaseAddress = new Uri(WebConfigurationManager.AppSettings["apiUrl"]);
            HttpResponseMessage response = await client.GetAsync("api/track/2");

            Product[] products = await response.Content.ReadAsAsync<Product[]>();
        }
        /// <summary>
        /// Fetches api/track/{id} as JSON and blocks on Result for both the request and the body
        /// read. apiUrl needs a trailing slash, because a relative path replaces the last segment
        /// of a base address that lacks one. For example, id 7 requests api/track/7 under apiUrl.
        /// </summary>
        public Product getData(int id)
        {
            try
            {
                var client = new HttpClient();
                client.BaseAddress = new Uri(WebConfigurationManager.AppSettings["apiUrl"]);
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                HttpResponseMessage response = client.GetAsync("api/track/"+id).Result;

                if (response.IsSuccessStatusCode)
                {
                    return response.Content.ReadAsAsync<Product>().Result;
                }

                else
                    throw new HttpRequestException(System.Net.HttpStatusCode.NotFound.ToString());
            }
            catch (HttpRequestException)
            {
                // Reached from the non-success branch above as well as from request failures; the
                // exception message is not used.
                return null;
            }
            catch (AggregateException)
            {
                // Result wraps network and deserialization faults in AggregateException, so those
                // also give null; errors from building the Uri, such as a missing apiUrl, still
                // propagate.
                return null;
            }
        }

        /// <summary>
        /// Builds a new list on each call, so a caller may change it without affecting others; the
        /// IDs run from 0 to 2.
        /// </summary>
        public static IList<Country> GetCountry()
        {
            return new List<Country> {   
                 new Country { CountryID = 0, Name = "Беларусь" },  
                 new Country { CountryID = 1, Name = "Сингапур" },  
                 new Country { CountryID = 2, Name = "Китай" }};
        }


        public static bool isLogged()
        {
           // Reads the principal through HttpContext.Current, so it works only on a thread that
           // carries a request context.
           return HttpContext.Current.User.Identity.IsAuthenticated;
        }
        public static int GetUserID()
        {
            // The cast requires the membership provider to return the User subtype; any other type
            // throws InvalidCastException.
            return ((User)Membership.GetUser()).Id;
        }

        /// <summary>
        /// Looks up one track number through LibTracker and maps each result and its records in
        /// order. Unlike GetTrackNumbersInfo, it reads neither the XML document nor the current
        /// user.
        /// </summary>
        public static IList<TrackNumbers> GetGuestTrackNumbersInfo(string aTrackNumber, int aCountryDestanationID)
        {
            LibTracker.TrakNumbers trackNumbers = new LibTracker.TrakNumbers();
            var dataInputs = new List<LibTracker.DataInput>() { 
                          new LibTracker.DataInput { TrackNumber = aTrackNumber, CountryDestanationID = aCountryDestanationID } 
                        };
            var tracksinfo = trackNumbers.CheckTrackNumbers(dataInputs);
            var tracks = new List<TrackNumbers>();
            foreach (var item in tracksinfo)
            {
                var tr = new TrackNumbers();
                tr.TrackNumber = item.TrackNumber;
                tr.ListRecords = new List<Record>();
                foreach (LibTracker.PostRecord itemrec in item.Records)
                {
                    var rec = new Record();
                    // Date maps to DateTime, the Record text to Event, and PostServiceName to
                    // PostService.
                    rec.DateTime = itemrec.Date;
                    rec.Event = itemrec.Record;
                    rec.PostService = itemrec.PostServiceName;
                    tr.ListRecords.Add(rec);
                }
                tracks.Add(tr);
            }
            return tracks;

        }

        public static IList<TrackNumbers> GetTrackNumbersInfo(int UserID)
        {

            // Matches entries by comparing the UserID element text with UserID.ToString(), so
            // stored IDs must be plain decimal text; UserID 1 matches the seed entry. An entry
            // without a UserID element throws a NullReferenceException here.
            var query = _xDoc.Element("TrackNumbers").Elements().Where(e => e.Element("UserID").Value.Equals(UserID.ToString()));
            var lst = new List<TrackNumbers>();
            foreach (var item in query)
            {
                var tr = new TrackNumbers();
                tr.TrackNumber = item.Element("Number").Value;
                var records = item.Element("Records").Elements();
                tr.ListRecords = new List<Record>();
                foreach (var itemrec in records)
                {
                    var rec = new Record();
                    // DateTime.Parse uses the current culture. The dates written by AddNewDataInDB
                    // come from ToShortDateString, so they read back correctly only under the same
                    // culture.
                    rec.DateTime = DateTime.Parse(itemrec.Attribute("Data").Value);
                    rec.Event = itemrec.Attribute("Event").Value;
                    rec.PostService = itemrec.Attribute("PostService").Value;
                    tr.ListRecords.Add(rec);
                }
                lst.Add(tr);
            }
            return lst;
        }

        /// <summary>
        /// Appends one TrackNumber element per item under the root, tagged with GetUserID, so a
        /// logged-in membership user is required. Numbers already present are not checked, so a
        /// repeated number adds a second entry.
        /// </summary>
        public static void AddNewDataInDB(IList<TrackNumbers> lst)
        {
            var xEl = _xDoc.Element("TrackNumbers");
            foreach (var item in lst)
            {
                var xRecords = new XElement("Records");
                // xRecords is attached to the tree first and filled afterwards; it is the same
                // object, so records added in the loop below appear in the document.
                xEl.Add(new XElement("TrackNumber",
                     new XElement("Number", item.TrackNumber),
                     new XElement("UserID", GetUserID()),
                     xRecords

                     ));
                foreach (var itemrec in item.ListRecords)
                {
                    // Only the date is kept: a record at 14:30 reads back as midnight of the same
                    // day.
                    var date = itemrec.DateTime.ToShortDateString();
                    xRecords.Add(
                            new XElement("Record",
                                    new XAttribute("Data", date),
                                    new XAttribute("Event", itemrec.Event),
                                    new XAttribute("PostService", itemrec.PostService))
                            );

                }
            }
        }
    }
}
