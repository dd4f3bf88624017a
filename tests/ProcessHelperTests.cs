/*
 * Runs the validator executable that sits beside the test assembly through ValidatorController and
 * checks what it reports. Each test instance gets its own temporary folder, which the constructor
 * creates and Dispose deletes with everything in it. Answer parses the validator's JSON reply and
 * then waits for the process to exit, so two runs in one test never overlap. FakeApp writes a
 * script whose only effect is a "started" marker file, which shows whether the app was really
 * launched. The last test compares the parent-process lookup with the parent id reported by ps.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SwiftProsessHelper.Tools;
using SwiftProsessHelper.Validator;
using Xunit;

public class ProcessHelperTests : IDisposable
{
    /// <summary>
    /// Static and public so that SwiftHubTests uses the same validator binary and the same FakeApp
    /// helper.
    /// </summary>
    public static readonly string ValidatorPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SwiftlyLinkSecurity.exe");
    /// <summary>
    /// A GUID in "N" format gives every test instance a separate folder, so parallel tests never
    /// see each other's marker files.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "validator-" + Guid.NewGuid().ToString("N"));

    public ProcessHelperTests() => Directory.CreateDirectory(_folder);

    public void Dispose() => Directory.Delete(_folder, true);

    /// <summary>
    /// The validator serves one connection on a fixed pipe name and then exits; the next one may
    /// only start once it has gone, or its client could reach the old one.
    /// </summary>
    public static async Task<JObject> Answer(ValidatorController controller)
    {
        var answer = JObject.Parse(await controller.GetValidationResult());
        // The 5000 ms limit makes the test fail instead of hang if the validator keeps running
        // after it has answered.
        Assert.True(controller.GetValidatorProcess().WaitForExit(5000));
        return answer;
    }

    /// <summary>
    /// An executable script standing for an installed app; running it leaves a marker file.
    /// </summary>
    public static string FakeApp(string folder)
    {
        var app = Path.Combine(folder, "App.exe");
        // Despite the .exe name this is a POSIX shell script, so it needs the shebang and the
        // executable bit; it creates "started" in the directory the script lives in.
        File.WriteAllText(app, "#!/bin/sh\ntouch \"$(dirname \"$0\")/started\"\n");
        // Without the executable bit, launching the script would fail.
        Process.Start("chmod", $"+x \"{app}\"").WaitForExit();
        return app;
    }

    [Fact]
    public async Task ValidatorReadsTheArgumentsBackAndAnswers()
    {
        var app = FakeApp(_folder);
        var controller = new ValidatorController(ValidatorPath);
        // The bundle id mixes quotes and backslashes and the token is only spaces, so the checks
        // below show that escaping round-trips and that a blank token is left off the command
        // line.
        controller.RunApp(app, "1.2.0", "com.\"quoted\"\\path\\", "  ", isOpenApp: false);

        var answer = await Answer(controller);

        Assert.True((bool)answer["Passed"]);
        Assert.Equal(app, (string)answer["AppPath"]);
        Assert.Equal("com.\"quoted\"\\path\\", (string)answer["BundleId"]);
        Assert.Contains("build-number=\"1.2.0\"", controller.GetValidatorProcess().StartInfo.Arguments);
        Assert.DoesNotContain("user-token", controller.GetValidatorProcess().StartInfo.Arguments);
        // With isOpenApp false the validator only checks the app, so the marker file must not
        // appear.
        Assert.False(File.Exists(Path.Combine(_folder, "started")));
    }

    [Fact]
    public async Task OpenAppStartsItAndMissingAppsFail()
    {
        var app = FakeApp(_folder);
        var controller = new ValidatorController(ValidatorPath);
        controller.RunApp(app, isOpenApp: true);
        Assert.True((bool)(await Answer(controller))["Started"]);
        Assert.Equal(0, controller.GetValidatorProcess().ExitCode);
        // The app is launched after the validator answers, so the marker is polled up to 50 times
        // at 100 ms, about 5 s in all.
        for (int i = 0; i < 50 && !File.Exists(Path.Combine(_folder, "started")); i++) Thread.Sleep(100);
        Assert.True(File.Exists(Path.Combine(_folder, "started")));

        // The same controller is reused; this is possible only because Answer waited for the first
        // validator to exit.
        controller.RunApp(Path.Combine(_folder, "missing.exe"), isOpenApp: true);
        Assert.False((bool)(await Answer(controller))["Passed"]);
        Assert.Equal(1, controller.GetValidatorProcess().ExitCode);
    }

    [Fact]
    public void StopAppEndsTheRunningValidator()
    {
        var controller = new ValidatorController(ValidatorPath);
        controller.RunApp(FakeApp(_folder));
        var process = controller.GetValidatorProcess();
        // Nobody reads the answer, so the validator stays alive, and the 500 ms wait proves it is
        // still running before StopApp.
        Assert.False(process.WaitForExit(500));

        controller.StopApp();

        Assert.True(process.WaitForExit(5000));
    }

    [Fact]
    public void ParentProcessIsTheOneThatStartedThisProcess()
    {
        // "-o ppid=" prints only the parent id without a header; Trim removes the padding ps adds
        // around it.
        var ps = Process.Start(new ProcessStartInfo("ps", $"-o ppid= -p {Process.GetCurrentProcess().Id}") { RedirectStandardOutput = true, UseShellExecute = false });
        var expected = int.Parse(ps.StandardOutput.ReadToEnd().Trim());

        Assert.Equal(expected, ProcessExtensions.GetParentProcess().Id);
    }
}
