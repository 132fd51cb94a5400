// Stand-in for the postal services' tracking pages: GET /{service sid}/{number} or
// /{service sid}?track={number} gives that service's page for the number, with one table row per
// event of data/postal.json (date, event, office); a number it doesn't know gets no rows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace Stubs
{
    public class PostalEvent
    {
        public string Date;
        public string Event;
        public string Office;
    }

    public class PostalStub
    {
        // Service sid -> track number -> events.
        private readonly Dictionary<string, Dictionary<string, List<PostalEvent>>> services;
        private readonly HttpListener listener = new HttpListener();

        public PostalStub(string file, string prefix)
        {
            services = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, List<PostalEvent>>>>(File.ReadAllText(file));
            listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() => { while (true) Serve(listener.GetContext()); }) { IsBackground = true }.Start();
        }

        private void Serve(HttpListenerContext context)
        {
            var parts = context.Request.Url.AbsolutePath.Trim('/').Split('/');
            string number = parts.Length > 1 ? WebUtility.UrlDecode(parts[1]) : context.Request.QueryString["track"];
            Dictionary<string, List<PostalEvent>> tracks;
            var page = new StringBuilder();
            if (!services.TryGetValue(parts[0], out tracks) || string.IsNullOrEmpty(number))
                context.Response.StatusCode = 404;
            else
            {
                var events = tracks.FirstOrDefault(t => string.Equals(t.Key, number, StringComparison.OrdinalIgnoreCase)).Value;
                page.AppendFormat("<html><body><h1>{0}</h1><table>\n", SecurityElement.Escape(number));
                foreach (var e in events ?? new List<PostalEvent>())
                    page.AppendFormat("<tr><td>{0}</td><td>{1}</td><td>{2}</td></tr>\n",
                        SecurityElement.Escape(e.Date), SecurityElement.Escape(e.Event), SecurityElement.Escape(e.Office));
                page.Append("</table></body></html>");
            }
            var bytes = Encoding.UTF8.GetBytes(page.ToString());
            context.Response.ContentType = "text/html; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
