// Stand-in for the app validator that ValidatorController starts. It reads the arguments RunApp
// builds (app-path, build-number, bundle-id, user-token, is-open-app), checks that app-path names
// an existing file, starts the app when is-open-app is True and it passed, and answers the first
// connection on AppValidatorPipe with one JSON line.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using Newtonsoft.Json;

namespace SwiftlyLinkSecurity
{
    public static class Program
    {
        public const string PipeName = "AppValidatorPipe";

        public static int Main(string[] args)
        {
            var values = new Dictionary<string, string>();
            foreach (var arg in args)
            {
                var pair = arg.Split(new[] { '=' }, 2);
                if (pair.Length == 2) values[pair[0]] = pair[1];
            }
            values.TryGetValue("app-path", out var appPath);
            values.TryGetValue("build-number", out var buildNumber);
            values.TryGetValue("bundle-id", out var bundleId);
            var openApp = values.TryGetValue("is-open-app", out var isOpenApp) && isOpenApp == "True";
            var passed = !string.IsNullOrEmpty(appPath) && File.Exists(appPath);

            string message = passed ? "Приложение проверено" : "Файл приложения не найден";
            var started = false;
            if (passed && openApp)
            {
                try
                {
                    Process.Start(new ProcessStartInfo(appPath) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(appPath) });
                    started = true;
                }
                catch (Exception ex)
                {
                    message = "Не удалось запустить приложение: " + ex.Message;
                }
            }

            var reply = JsonConvert.SerializeObject(new
            {
                Passed = passed,
                Started = started,
                AppPath = appPath,
                BuildNumber = buildNumber,
                BundleId = bundleId,
                Message = message
            });
            using (var pipe = new NamedPipeServerStream(PipeName, PipeDirection.InOut, 1))
            {
                pipe.WaitForConnection();
                var reader = new StreamReader(pipe);
                var writer = new StreamWriter(pipe) { AutoFlush = true };
                reader.ReadLine();
                writer.WriteLine(reply);
                // Returns once the client has closed its end, so the reply has been read.
                reader.ReadToEnd();
            }
            return passed ? 0 : 1;
        }
    }
}
