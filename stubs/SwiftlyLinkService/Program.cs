// Stand-in for the SwiftlyLink Windows service, as a console program.
// Usage: SwiftlyLinkService.exe [--pipe NAME] [--user LOGIN:PASSWORD]... [--app APPID:BUILDTOKEN]...
using System;
using System.Collections.Generic;
using System.Threading;

namespace SwiftlyLinkService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var pipe = "SwiftlyLinkPipe";
            var users = new Dictionary<string, string>();
            var apps = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                var pair = args[i + 1].Split(new[] { ':' }, 2);
                if (args[i] == "--pipe") pipe = args[i + 1];
                else if (args[i] == "--user" && pair.Length == 2) users[pair[0]] = pair[1];
                else if (args[i] == "--app" && pair.Length == 2) apps[pair[0]] = pair[1];
                else throw new ArgumentException("Unknown argument: " + args[i]);
            }
            using (var server = new LinkServiceServer(pipe, users, apps))
            {
                server.Start();
                Console.WriteLine($"SwiftlyLink service stand-in on pipe {pipe}: {users.Count} users, {apps.Count} apps");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
