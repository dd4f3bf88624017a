/*
 * Launches an external validator executable with key="value" command-line arguments and keeps the
 * last started Process so it can be inspected or killed. It reads a validation result through a
 * PipeClient on the pipe named AppValidatorPipe. StopApp and GetValidatorProcess only act on a
 * process after RunApp has run.
 */
using Swift.Service.API;
using System;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;

namespace SwiftProsessHelper.Validator
{
    public class ValidatorController
    {
        private readonly string _validatorPath;
        private Process _validatorProcess;
        public PipeClient pipeClient { get; set; }
        public ValidatorController(string validatorPath = null)
        {
            _validatorPath = validatorPath ?? @"F:\VisualStudioProjects\SwiftHub\SwiftlyLinkSecurity\bin\Debug\SwiftlyLinkSecurity.exe";
            pipeClient = new PipeClient("AppValidatorPipe", 1000);
        }

        public void RunApp(string app_path = "", string build_number = "", string bundle_id = "", string user_token = "", bool isOpenApp = false)
        {
            string arguments = "";

            // Blank values are left out; each kept value is trimmed, escaped, quoted and followed
            // by a space, and is-open-app is always passed, e.g. app-path="C:\a b"
            // is-open-app="False".
            arguments += (app_path.Trim()  == "" ? "" : $"app-path=\"{EscapeArgument(app_path.Trim())}\" ");
            arguments += (build_number.Trim() == "" ? "" : $"build-number=\"{EscapeArgument(build_number.Trim())}\" ");
            arguments += (bundle_id.Trim() == "" ? "" : $"bundle-id=\"{EscapeArgument(bundle_id.Trim())}\" ");
            arguments += (user_token.Trim() == "" ? "" : $"user-token=\"{EscapeArgument(user_token.Trim())}\" ");
            arguments += $"is-open-app=\"{isOpenApp.ToString()}\" ";
            var startInfo = new ProcessStartInfo
            {
                FileName = _validatorPath,
                Arguments = arguments.Trim()
            };
            // Each call disposes and overwrites the stored process, so StopApp and
            // GetValidatorProcess only see the latest one.
            _validatorProcess?.Dispose();
            _validatorProcess = Process.Start(startInfo);
        }

        /// <summary>
        /// Applies Windows command-line quoting for text between double quotes: backslashes are
        /// literal unless they come before a quote, so a run before a quote is doubled plus one,
        /// e.g. a\"b becomes a\\\"b.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            var result = new StringBuilder();
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                    result.Append('\\', backslashes * 2 + 1);
                else
                    result.Append('\\', backslashes);
                result.Append(c);
                backslashes = 0;
            }
            // Trailing backslashes are doubled so that the closing quote RunApp adds is not
            // escaped, e.g. C:\dir\ becomes C:\dir\\.
            result.Append('\\', backslashes * 2);
            return result.ToString();
        }

        public Process GetValidatorProcess()
        {
            return _validatorProcess;
        }
        public void StopApp()
        {
            // Kill is only tried on a process that was started and is still running.
            if (_validatorProcess != null && !_validatorProcess.HasExited)
                _validatorProcess.Kill();
        }
        public async Task<string> GetValidationResult()
        {
            if (pipeClient == null) return null;
            return await pipeClient.SendAsync(null);
        }
    }


}
