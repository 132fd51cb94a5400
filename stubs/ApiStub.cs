// Stand-in for the posttracker Web API: the api/user/* calls of Registration.cs and
// GET api/track/{id} of Loader.getData, answered from the shared Store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Stubs
{
    public class ApiStub
    {
        private readonly Store store;
        private readonly HttpListener listener = new HttpListener();

        public ApiStub(Store store, string prefix)
        {
            this.store = store;
            listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() => { while (true) Serve(listener.GetContext()); }) { IsBackground = true }.Start();
        }

        private void Serve(HttpListenerContext context)
        {
            int status = 200;
            JToken answer;
            try
            {
                string path = context.Request.Url.AbsolutePath.Trim('/').ToLowerInvariant();
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                var request = body.Length > 0
                    ? JsonConvert.DeserializeObject<JObject>(body, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None })
                    : new JObject();
                lock (store)
                    answer = Answer(path, request);
            }
            catch (Exception ex)
            {
                answer = null;
                status = 500;
                Console.Error.WriteLine(ex);
            }
            if (answer == null && status == 200)
                status = 404;
            else if (answer is JValue && answer.Type == JTokenType.Boolean)
            {
                status = (bool)answer ? 200 : 401;
                answer = new JObject();
            }
            var bytes = Encoding.UTF8.GetBytes((answer ?? new JObject()).ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// The answer to one call: JSON for 200, null for not found, false for refused.
        /// </summary>
        private JToken Answer(string path, JObject request)
        {
            var item = request["item"] as JObject ?? request;
            int id = (int?)request["id"] ?? 0;
            string name = (string)item["UserName"];
            StoredUser user;
            if (path.StartsWith("api/track/"))
            {
                var track = store.Tracks.FirstOrDefault(t => t.Id.ToString() == path.Substring("api/track/".Length));
                return track == null ? null : JObject.FromObject(track);
            }
            switch (path)
            {
                case "api/user/postuser":
                    user = new StoredUser
                    {
                        Id = store.Users.Count == 0 ? 1 : store.Users.Max(u => u.Id) + 1,
                        UserName = name ?? (string)item["UserNameTransfered"],
                        Email = (string)item["Email"],
                        Password = (string)item["Password"],
                        LastActivityDate = DateTime.UtcNow
                    };
                    store.Users.Add(user);
                    return ToJson(user, false);
                case "api/user/putuser":
                    user = store.Users.FirstOrDefault(u => u.Id == id);
                    if (user == null)
                        return null;
                    user.UserName = name ?? user.UserName;
                    user.Email = (string)item["Email"] ?? user.Email;
                    return ToJson(user, false);
                case "api/user/getuserbyemail":
                    user = store.Users.FirstOrDefault(u => string.Equals(u.Email, (string)item["Email"], StringComparison.OrdinalIgnoreCase));
                    return ToJson(user, false);
                case "api/user/deleteuser":
                    user = store.Find(name);
                    if (user == null)
                        return null;
                    store.Users.Remove(user);
                    if (id == 1)
                        store.Tracks.RemoveAll(t => t.UserId == user.Id);
                    return ToJson(user, false);
                case "api/user/authenticateuser":
                    user = store.Find((string)item["UserNameTransfered"]);
                    if (user == null || user.Password != (string)item["Password"])
                        return false;
                    user.LastActivityDate = DateTime.UtcNow;
                    return ToJson(user, false);
                case "api/user/getuser":
                    int userId = (int?)item["Id"] ?? 0;
                    user = userId > 0 ? store.Users.FirstOrDefault(u => u.Id == userId) : store.Find(name);
                    if (user != null && id == 1)
                        user.LastActivityDate = DateTime.UtcNow;
                    return ToJson(user, false);
                case "api/user/getallusers":
                    return Page(store.Users, request);
                case "api/user/findusersbyname":
                    return Page(store.Users.Where(u => Like(u.UserName, (string)request["name"])), request);
                case "api/user/findusersbyemail":
                    return Page(store.Users.Where(u => Like(u.Email, (string)request["name"])), request);
                case "api/user/getnumberofusersonline":
                    var from = DateTimeOffset.Parse((string)request["datetime"]).UtcDateTime;
                    return store.Users.Count(u => u.LastActivityDate >= from);
                case "api/user/getpassword":
                    return ToJson(store.Find(name), true);
                case "api/user/changepassword":
                    user = store.Find((string)item["Email"]);
                    if (user == null || user.Password != name)
                        return false;
                    user.Password = (string)item["Password"];
                    return ToJson(user, false);
                case "api/user/unlockuser":
                    return ToJson(store.Find(name), false);
            }
            return null;
        }

        private static JObject ToJson(StoredUser user, bool withPassword)
        {
            if (user == null)
                return null;
            var json = new JObject
            {
                ["Id"] = user.Id,
                ["UserNameTransfered"] = user.UserName,
                ["Email"] = user.Email,
                ["LastActivityDate"] = user.LastActivityDate.ToLocalTime()
            };
            if (withPassword)
                json["Password"] = user.Password;
            return json;
        }

        /// <summary>
        /// Page "id" (from 0) of "index" users, with the count of all that matched.
        /// </summary>
        private static JObject Page(IEnumerable<StoredUser> users, JObject request)
        {
            long pageIndex = (long?)request["id"] ?? 0, pageSize = (long?)request["index"] ?? int.MaxValue;
            var list = users.OrderBy(u => u.UserName).ToList();
            var page = list.Skip((int)Math.Min(pageIndex * pageSize, int.MaxValue)).Take((int)pageSize);
            return new JObject
            {
                ["userCollection"] = new JArray(page.Select(u => ToJson(u, false))),
                ["count"] = list.Count
            };
        }

        /// <summary>
        /// SQL LIKE: '%' is any run of characters, '_' one character, case-insensitive.
        /// </summary>
        private static bool Like(string value, string pattern)
        {
            var regex = "^" + Regex.Escape(pattern ?? string.Empty).Replace("%", ".*").Replace("_", ".") + "$";
            return value != null && Regex.IsMatch(value, regex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
    }
}
