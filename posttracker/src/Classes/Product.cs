/*
 * Holds one record of a place name, state text, date text, track number, its own integer id and a
 * user id. Each property passes values straight to and from its backing field, so null strings and
 * any integer are accepted as set.
 */
using System;
using System.Web;

namespace posttracker.Classes
{
    public class Product
    {
        private Int32 id;
        private string placeName;
        private string state;
        private string date;
        private string trackNumber;
        private Int32 userId;


        public Int32 Id
        {
            get { return this.id; }
            set { this.id = value; }
        }
        public string PlaceName
        {
            get { return this.placeName; }
            set { this.placeName = value; }
        }
        public string State
        {
            get { return this.state; }
            set { this.state = value; }
        }
        /// <summary>
        /// The date is kept as a string, so its format and any ordering or parsing are left to the
        /// code that sets and reads it.
        /// </summary>
        public string Date
        {
            get { return this.date; }
            set { this.date = value; }
        }
        public string TrackNumber
        {
            get { return this.trackNumber; }
            set { this.trackNumber = value; }
        }
        public Int32 UserId
        {
            get { return this.userId; }
            set { this.userId = value; }
        }
    }
}
