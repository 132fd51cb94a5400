// Stand-in for the posttracker Web API's database: the users and tracks that both the HTTP API
// stand-in and the SQL Server stand-in answer from, seeded from data/store.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Stubs
{
    public class StoredUser
    {
        public int Id;
        public string UserName;
        public string Email;
        public string Password;
        public DateTime LastActivityDate;
    }

    public class StoredTrack
    {
        public int Id;
        public string PlaceName;
        public string State;
        public string Date;
        public string TrackNumber;
        public int UserId;
    }

    public class Store
    {
        public List<StoredUser> Users = new List<StoredUser>();
        public List<StoredTrack> Tracks = new List<StoredTrack>();

        public static Store Load(string file)
        {
            return JsonConvert.DeserializeObject<Store>(File.ReadAllText(file));
        }

        /// <summary>
        /// The user whose name or e-mail is the key, compared as SQL Server's default collation does.
        /// </summary>
        public StoredUser Find(string key)
        {
            return Users.FirstOrDefault(u => string.Equals(u.UserName, key, StringComparison.OrdinalIgnoreCase)
                                          || string.Equals(u.Email, key, StringComparison.OrdinalIgnoreCase));
        }
    }
}
