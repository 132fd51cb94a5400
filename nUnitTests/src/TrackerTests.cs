using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LibTracker;
using NUnit.Framework;

namespace nUnitTests
{
    /// <summary>
    /// Tracking through LibTracker against the postal stand-in (stubs/PostalStub.cs).
    /// </summary>
    public class TrackerTests
    {
        [Test]
        public void TestCheckTrackNumbers()
        {
            var results = new TrakNumbers().CheckTrackNumbers(new List<DataInput>
            {
                new DataInput { TrackNumber = "RA123456785CN", CountryDestanationID = 0 },
                new DataInput { TrackNumber = "RF094887335SG", CountryDestanationID = 2 }
            });

            Assert.AreEqual(new[] { "RA123456785CN", "RF094887335SG" }, results.Select(r => r.TrackNumber));
            // The mask picks the Chinese service (group date, ';' text groups), then the destination the
            // Belarusian one (';' date groups joined by date_dlm, ';' text groups).
            var records = results[0].Records;
            Assert.AreEqual(new[] { "Почта Китая", "Почта Китая", "Почта Беларуси" }, records.Select(r => r.PostServiceName));
            Assert.AreEqual(new System.DateTime(2013, 3, 10), records[0].Date);
            Assert.AreEqual("SHANGHAI 200001 Прием ", records[0].Record);
            Assert.AreEqual(new System.DateTime(2013, 3, 20), records[2].Date);
            Assert.AreEqual("Вручение адресату MINSK 220050 ", records[2].Record);
            // The Singapore service by mask (url with postflds, one date and one text group); the Chinese
            // service has no events for this number.
            records = results[1].Records;
            Assert.AreEqual(2, records.Count);
            Assert.AreEqual(2, records[0].PostServiceId);
            Assert.AreEqual(new System.DateTime(2012, 7, 13), records[0].Date);
            Assert.AreEqual("Получение отправления в учреждение обмена, исход", records[0].Record);

            // Any count of numbers, none or more than 64, is taken (here of a form and a country that no
            // service knows).
            Assert.IsEmpty(new TrakNumbers().CheckTrackNumbers(new List<DataInput>()));
            var many = Enumerable.Repeat(new DataInput { TrackNumber = "LZ123456789US", CountryDestanationID = 3 }, 65);
            Assert.AreEqual(65, new TrakNumbers().CheckTrackNumbers(many).Count);
        }

        [Test]
        public void TestGetXmlRecordsFromPostServices()
        {
            var track = new TrackNumber(new XMLDataSet("RF094887335SG", "0", null), new ManualResetEvent(false));
            var xml = track.GetXmlRecordsFromPostServices();

            Assert.AreEqual("RF094887335SG", (string)xml.Root.Attribute("Number"));
            var records = xml.Root.Elements("Record").ToList();
            Assert.AreEqual(4, records.Count);
            Assert.AreEqual("Почта Беларуси", (string)records[3].Element("PostServiceName"));
            Assert.AreEqual("Передача отправления таможне, вход MINSK PI 2 ", (string)records[3].Element("Record"));
        }

        [Test]
        public void TestServicesThatFailAddNoRecords()
        {
            var services = new DataSet("RF094887335SG",
                // No such service: the request fails.
                new PostServiceInfo { Id = 7, Url = "http://127.0.0.1:5090/nosuch/[TRACKNO]", Info = "(.*)", InfoSes = "1", DateSe = "1", DateDlm = "" },
                // An info pattern that doesn't parse.
                new PostServiceInfo { Id = 8, Url = "http://127.0.0.1:5090/by/[TRACKNO]", Info = "(", InfoSes = "1", DateSe = "1", DateDlm = "" },
                // The date found by a pattern run over the match.
                new PostServiceInfo { Url = "http://127.0.0.1:5090/by/[TRACKNO]", Name = "by", Info = "<tr>(.*)</tr>", InfoSes = "1", DateSe = @"\d{4}-\d{2}-\d{2}", DateDlm = "" },
                // Dates joined as "20120801", which no culture parses: the records come without one.
                new PostServiceInfo { Id = 9, Url = "http://127.0.0.1:5090/by/[TRACKNO]", Info = @"<td>(\d{4})-(\d{2})-(\d{2})</td>", InfoSes = "1", DateSe = "1;2;3;", DateDlm = "" });
            var done = new ManualResetEvent(false);

            var records = new TrackNumber(services, done).GetRecordsFromPostServices().Records;

            Assert.AreEqual(4, records.Count);
            Assert.AreEqual(-1, records[0].PostServiceId);
            Assert.AreEqual(new System.DateTime(2012, 8, 1), records[0].Date);
            Assert.AreEqual(new System.DateTime(2012, 8, 2), records[1].Date);
            Assert.AreEqual(System.DateTime.MinValue, records[3].Date);
            Assert.AreEqual("2012", records[3].Record);
            Assert.True(done.WaitOne(0));
        }

        [Test]
        public void TestServicesAreChosenByMaskAndCountry()
        {
            var dataSet = new XmlServices("RA1", "7",
                "<trackchecker.services><servlst>" +
                "<serv id='1' countryid='5' mask='[' />" +
                "<serv id='2' countryid='7' mask='^RA' />" +
                "<serv id='3' countryid='8' />" +
                "<serv id='4' countryid='9' mask='^RB' />" +
                "</servlst></trackchecker.services>");

            // An invalid mask is skipped, a missing one matches every number, and a service that the
            // mask and the country both pick comes once.
            Assert.AreEqual(new int?[] { 2, 3 }, dataSet.GetPostServices().Select(s => s.Id));
        }

        private class DataSet : IPostDataSet
        {
            private readonly PostServiceInfo[] services;

            public DataSet(string trackNumber, params PostServiceInfo[] services)
            {
                TrackNumber = trackNumber;
                this.services = services;
            }

            public string TrackNumber { get; private set; }

            public IEnumerable<PostServiceInfo> GetPostServices()
            {
                return services;
            }
        }

        private class XmlServices : XMLDataSet
        {
            public XmlServices(string trackNumber, string countryId, string xml) : base(trackNumber, countryId, null)
            {
                XMLFile = xml;
            }
        }
    }
}
