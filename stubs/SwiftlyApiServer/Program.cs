// Stand-in for the Swiftly web API: starts ApiServer on a loopback prefix.
// Usage: SwiftlyApiServer.exe [prefix] [data.json]
using System;
using System.IO;
using System.Threading;

namespace SwiftlyApiServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
            var data = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json");
            using (var server = new ApiServer(prefix, data))
            {
                server.Start();
                Console.WriteLine($"Swiftly API stand-in listening on {prefix}");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
