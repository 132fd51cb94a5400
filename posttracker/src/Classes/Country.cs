/*
 * Holds a country's name and integer identifier; each property reads or writes its backing field
 * directly, with no checks.
 */
using System.Web;

namespace posttracker.Classes
{
    public class Country
    {
        private string name;
        private int countryID;

        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }
        public int CountryID
        {
            get { return this.countryID; }
            set { this.countryID = value; }
        }
    }
}
