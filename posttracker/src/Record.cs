/*
 * Data classes for tracking results: a Record is one dated event from a post service, and
 * TrackNumbers pairs a track number with its records.
 */
using System;
using System.Collections.Generic;
using System.Web;
using posttracker.Classes;


namespace posttracker
{
    public class Record
    {
        public DateTime DateTime { get; set; }

        public string Event { get; set; }

        public string PostService { get; set; }
    }

    public class TrackNumbers
    {
        public string TrackNumber { get; set; }

        public IList<Record> ListRecords { get; set; }
    }
}
