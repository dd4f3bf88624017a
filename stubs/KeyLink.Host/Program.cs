// Stand-in for the KeyLink hotkey host, as a console program.
// Usage: KeyLink.Host.exe [--pipe NAME] MANIFEST.json...
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using KeyLink.Protocol.Ipc;
using KeyLink.Protocol.Manifest;

namespace KeyLink.Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var pipe = KeyLinkPipeDefaults.PipeName;
            var manifests = new List<KeyLinkManifest>();
            var serializer = new KeyLinkManifestSerializer();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--pipe" && i + 1 < args.Length) pipe = args[++i];
                else manifests.Add(serializer.Deserialize(File.ReadAllText(args[i])));
            }
            using (var server = new KeyLinkHostServer(pipe, manifests))
            {
                server.Start();
                Console.WriteLine($"KeyLink host stand-in on pipe {pipe}: {manifests.Count} manifests");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
