// Stand-in host: starts the posttracker Web API stand-in (HTTP), the SQL Server stand-in (TDS)
// that share one store of users and tracks, and the postal services' tracking pages stand-in.
using System;
using System.IO;
using System.Threading;

namespace Stubs
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string data = args.Length > 0 ? args[0] : "data";
            var store = Store.Load(Path.Combine(data, "store.json"));
            new ApiStub(store, "http://127.0.0.1:5080/").Start();
            new TdsStub(store, 14330).Start();
            new PostalStub(Path.Combine(data, "postal.json"), "http://127.0.0.1:5090/").Start();
            Console.WriteLine("stand-ins ready: api http://127.0.0.1:5080/, sql 127.0.0.1,14330, postal http://127.0.0.1:5090/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
