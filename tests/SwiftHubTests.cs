/*
 * Drives the desktop client's commands, view models and helpers against ApiServerFixture, a local
 * HTTP server shared by the whole class through IClassFixture. xUnit creates a new instance for
 * every test, so the constructor reconfigures the static AppDefault (aliased Defaults) each time:
 * base URL, app token, an install folder inside a per-test temp directory, the validator from
 * ProcessHelperTests and a currency-rates URL served by the fixture. Dispose removes that
 * directory and the remembered-user folder under ApplicationData. Because Defaults is static, the
 * signed-in token and user carry over between tests, which is why each test that needs an account
 * signs in first. SettingsViewModelTests checks the hotkey settings page against the pipe of a
 * KeyLinkHostFixture and against a pipe that has no host.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using KeyLink.Abstractions.Enums;
using KeyLink.Abstractions.Models;
using KeyLink.Client;
using Newtonsoft.Json.Linq;
using Swiftly.Api.Contracts.Applications.Models.ApplicationDetails;
using SwiftHub.Commands.Application;
using SwiftHub.Commands.Auth;
using SwiftHub.Commands.Shop;
using SwiftHub.Enums;
using SwiftHub.Models.User;
using SwiftHub.Service;
using SwiftHub.Utils;
using SwiftHub.ViewModel.Auth;
using SwiftHub.ViewModel.Main.Pages;
using SwiftHub.ViewModel.Pages.Library;
using SwiftHub.ViewModel.Pages.Shop;
using WeldeTor.Utils;
using Xunit;
using Defaults = SwiftHub.AppDefault.AppDefault;

public class SwiftHubTests : IClassFixture<ApiServerFixture>, IDisposable
{
    private readonly ApiServerFixture _api;
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "swifthub-" + Guid.NewGuid().ToString("N"));

    public SwiftHubTests(ApiServerFixture api)
    {
        _api = api;
        Defaults.Configure(api.BaseUrl, "dev-app-token", "swifthub");
        // Install paths always point inside this test's temp folder, so installs made here never
        // reach a real install location.
        Defaults.AppPathInstall = Path.Combine(_folder, "Apps");
        Defaults.ValidatorPath = ProcessHelperTests.ValidatorPath;
        Defaults.CurrencyRatesUrl = api.BaseUrl + "currency/rates";
        Directory.CreateDirectory(Defaults.AppPathInstall);
    }

    public void Dispose()
    {
        Directory.Delete(_folder, true);
        // The folder name matches the one SignInForm gives AppDataManager, so a remembered sign-in
        // does not survive into the next test.
        var userData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SwiftHubTests-auth");
        if (Directory.Exists(userData)) Directory.Delete(userData, true);
    }

    private static Task SignIn(string email, string password) => Defaults.AuthService.LoginAsync(email, password);

    private static async Task<ApplicationDetailedResponse<string>> App(string guid) => (await Defaults.ApplicationService.GetApplicationDetailed(guid)).Data;

    /// <summary>
    /// AppDataManager is keyed on the UserData type name and the "SwiftHubTests-auth" folder, which
    /// Dispose deletes.
    /// </summary>
    private static AuthViewModel SignInForm(string login, string password, bool isDontExit) => new AuthViewModel
    {
        Login = login,
        PasswordValue = password,
        IsDontExit = isDontExit,
        AppDataManager = new AppDataManager(nameof(UserData), "SwiftHubTests-auth", "swifthub")
    };

    [Fact]
    public async Task SignInStoresTheTokenAndRemembersOrForgetsTheUser()
    {
        var command = new AuthCommand();
        var remembered = SignInForm(ApiServerFixture.DemoEmail, ApiServerFixture.DemoPassword, true);

        // When remembering is requested, sign-in puts the token on ApiClient, saves the login and
        // flag through AppDataManager, and fills Defaults.User with the RUB currency.
        Assert.True(await command.SignInAsync(remembered));
        Assert.False(string.IsNullOrEmpty(Defaults.ApiClient.GetUserToken()));
        Assert.Equal(ApiServerFixture.DemoEmail, remembered.AppDataManager.LoadData<UserData>().Login);
        Assert.True(remembered.AppDataManager.LoadData<UserData>().IsDontExit);
        Assert.Equal((ApiServerFixture.DemoEmail, true, ECurrency.RUB), (Defaults.User.Login, Defaults.User.IsDontExit, Defaults.User.Currency));

        var forgotten = SignInForm(ApiServerFixture.DemoEmail, ApiServerFixture.DemoPassword, false);
        Assert.True(await command.SignInAsync(forgotten));
        // Signing in again without remembering deletes the saved file instead of updating it, and
        // clears the flag on Defaults.User.
        Assert.False(forgotten.AppDataManager.DataExists());
        Assert.False(Defaults.User.IsDontExit);
    }

    [Fact]
    public async Task FailedSignInShowsTheServersMessage()
    {
        var command = new AuthCommand();

        // A wrong password makes the command return false and show the server's message with the
        // Error state.
        Assert.False(await command.SignInAsync(SignInForm(ApiServerFixture.DemoEmail, "wrong", true)));
        Assert.Equal((EStatus.Error, "Неверный email или пароль"), (command.Status.State, command.Status.Message));
        // Empty email and password fail with a message of their own.
        Assert.False(await command.SignInAsync(SignInForm("", "", true)));
        Assert.Equal("Введите email и пароль", command.Status.Message);
    }

    [Fact]
    public async Task InstallUnpacksTheAppWhereApplicationUtilsLooks()
    {
        await SignIn(ApiServerFixture.DemoEmail, ApiServerFixture.DemoPassword);
        var app = new LibraryAppViewModel { AppItem = await App("kumo") };
        // The install folder is new and empty, so the app cannot count as installed yet.
        Assert.False(app.IsInstalled);

        await new InstallApplicationCommand().InstallAsync(app);

        Assert.True(app.IsInstalled);
        // The app lands in a folder named after the app, holding an exe of the same name, with
        // spaces removed, as the "My App" to MyApp case below also shows.
        Assert.True(File.Exists(Path.Combine(Defaults.AppPathInstall, "Kumo", "Kumo.exe")));
        var notOwned = new LibraryAppViewModel { AppItem = await App("kairo-pro") };
        // The signed-in account does not own kairo-pro, so the install must throw and leave no
        // partial folder behind.
        await Assert.ThrowsAnyAsync<Exception>(() => new InstallApplicationCommand().InstallAsync(notOwned));
        Assert.False(Directory.Exists(Path.Combine(Defaults.AppPathInstall, "KairoPro")));
    }

    [Fact]
    public async Task OpenStartsTheInstalledExeThroughTheValidatorOrSaysWhyNot()
    {
        await SignIn(ApiServerFixture.DemoEmail, ApiServerFixture.DemoPassword);
        var app = new LibraryAppViewModel { AppItem = await App("kairo-pro") };
        var folder = Path.Combine(Defaults.AppPathInstall, "KairoPro");
        // The folder is filled by hand with the fake script instead of being installed, which
        // avoids a download for an app this account cannot install.
        Directory.CreateDirectory(folder);
        var exe = ProcessHelperTests.FakeApp(folder);
        var command = new OpenApplicationCommand();

        // OpenAsync returns the validator's JSON reply; the bundle id and build number come from
        // the catalogue entry's guid and metadata version.
        var answer = JObject.Parse(await command.OpenAsync(app));
        Thread.Sleep(500); // let the validator exit before another one starts on its pipe

        Assert.Equal(exe, (string)answer["AppPath"]);
        Assert.Equal(("kairo-pro", "2.0.0"), ((string)answer["BundleId"], (string)answer["BuildNumber"]));
        Assert.Equal(EStatus.Success, command.Status.State);

        File.Delete(exe);
        // An empty file has no shebang, so launching it fails; the command then sets Error and a
        // message with a fixed prefix.
        File.WriteAllText(exe, ""); // an exe that cannot be started
        await command.OpenAsync(app);
        Thread.Sleep(500);
        Assert.Equal(EStatus.Error, command.Status.State);
        Assert.StartsWith("Не удалось запустить приложение", command.Status.Message);
    }

    [Fact]
    public async Task ShopHandsFreeAppsToTheLibraryAndRefusesUnpaidOnes()
    {
        await SignIn("anna@swiftly.local", "anna-pass");
        var added = new List<ApplicationDetailedResponse<string>>();
        EventHandler<ApplicationDetailedResponse<string>> handler = (s, app) => added.Add(app);
        // The event is static, so the finally block unsubscribes; otherwise this handler would
        // keep filling the list during later tests.
        Defaults.AddNewApplication += handler;
        try
        {
            var command = new PurchaseApplicationCommand();
            Assert.True(await command.PurchaseAsync(new ShopItemViewModel { AppItem = await App("koe") }));
            // The free app is bought and AddNewApplication fires exactly once, with an entry
            // already marked as owned (IsHased).
            Assert.True(Assert.Single(added).IsHased);

            // The unpaid app makes PurchaseAsync return false, raises no further event and leaves
            // its refusal in Status.
            Assert.False(await command.PurchaseAsync(new ShopItemViewModel { AppItem = await App("kairo-pro") }));
            Assert.Single(added);
            Assert.Equal("Приложение не оплачено", command.Status.Message);
        }
        finally
        {
            Defaults.AddNewApplication -= handler;
        }
    }

    [Fact]
    public void PricesInRoublesOrConvertedWithFetchedRates()
    {
        // With the cached rates cleared, RUB is formatted without fetching them (the cache stays
        // null) while USD fetches them from the fixture URL; 100 turning into 1.25 USD means a
        // rate of 0.0125, and the CNY value shows that the whole table was stored.
        Defaults.CurrencyExchangeRate = null;

        // The expected text is built with ToString("F2"), so it follows the current culture's
        // decimal separator.
        Assert.Equal(499m.ToString("F2") + " ₽", CurrencyHelper.FormatPrice(499m, ECurrency.RUB));
        Assert.Null(Defaults.CurrencyExchangeRate);
        Assert.Equal(1.25m.ToString("F2") + " USD", CurrencyHelper.FormatPrice(100m, ECurrency.USD));
        Assert.Equal(0.089, Defaults.CurrencyExchangeRate.ConversionRates.CNY);
    }

    [Fact]
    public void UpdateCheckComparesTheInstalledExeVersion()
    {
        var app = new ApplicationDetailedResponse<string> { Name = "My App" };
        var folder = Path.Combine(Defaults.AppPathInstall, "MyApp");
        // Without an install folder the app is not installed, so there is no update.
        Assert.False(ApplicationUtils.IsNewerVersionAvailable(app));
        Directory.CreateDirectory(folder);
        Assert.True(ApplicationUtils.IsInstalledApplication(app));
        // A folder with no exe counts as installed, but there is nothing to compare, so there is
        // still no update.
        Assert.False(ApplicationUtils.IsNewerVersionAvailable(app));

        File.Copy(ProcessHelperTests.ValidatorPath, Path.Combine(folder, "MyApp.exe"));
        app.Metadata.Version = "1.0.0.0";
        Assert.False(ApplicationUtils.IsNewerVersionAvailable(app));
        app.Metadata.Version = "1.2.0";
        Assert.True(ApplicationUtils.IsNewerVersionAvailable(app));
    }

    [Fact]
    public void SizesFormatAndParse()
    {
        var culture = CultureInfo.CurrentCulture;
        // The invariant culture fixes "." as the decimal separator for both FormatSize and
        // ParseSize; the finally block restores the caller's culture.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        try
        {
            // The unit steps by 1024: 1536 / 1024 = 1.5 KB, 1023 stays in bytes, and 2048 << 40
            // stays 2048 TB because TB is the largest unit.
            Assert.Equal("1.5 KB", 1536L.FormatSize());
            Assert.Equal("1023 B", 1023L.FormatSize());
            Assert.Equal("2048 TB", (2048L << 40).FormatSize());
            // Parsing ignores case and surrounding spaces and multiplies by the same steps: 50 ×
            // 1024 × 1024 = 52428800.
            Assert.Equal(1536, "1.5 kb".ParseSize());
            Assert.Equal(52428800, " 50 MB ".ParseSize());
            // Empty input throws ArgumentException, while a missing or unknown unit throws
            // FormatException.
            Assert.Throws<ArgumentException>(() => "".ParseSize());
            Assert.Throws<FormatException>(() => "12".ParseSize());
            Assert.Throws<FormatException>(() => "1 XB".ParseSize());
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void ReinstallReportsAFailedInstall()
    {
        // A missing service exe gives a failed status with a message instead of an exception.
        var status = ServiceManager.ReinstallService(Path.Combine(_folder, "missing", "Service.exe"));

        Assert.Equal((false, "Service executable not found."), (status.IsSeccess, status.Message));
    }

    [Fact]
    public void ZipExtractsIntoANewFolderOnly()
    {
        var zip = Path.Combine(_folder, "app.zip");
        // Builds an archive with one nested entry, so extraction has to create the subfolders.
        using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry("bin/App.exe").Open())) writer.Write("app");
        var target = Path.Combine(_folder, "out");

        ZipUtils.ExtractZip(zip, target);

        Assert.Equal("app", File.ReadAllText(Path.Combine(target, "bin", "App.exe")));
        // A second extraction into the now existing folder throws IOException, and a missing
        // archive throws FileNotFoundException.
        Assert.Throws<IOException>(() => ZipUtils.ExtractZip(zip, target));
        Assert.Throws<FileNotFoundException>(() => ZipUtils.ExtractZip(Path.Combine(_folder, "none.zip"), target));
    }
}

/// <summary>
/// The KeyLinkHostFixture is shared by the class; its host holds four bindings spread over two
/// apps, and a gesture changed by one test stays changed on the host.
/// </summary>
public class SettingsViewModelTests : IClassFixture<KeyLinkHostFixture>
{
    private readonly KeyLinkHostFixture _host;

    public SettingsViewModelTests(KeyLinkHostFixture host) => _host = host;

    [Fact]
    public async Task RefreshListsAndFiltersTheHostsBindings()
    {
        var settings = new SettingsViewModel(new KeyLinkManagerClient(_host.PipeName));
        await settings.InitializeAsync();

        Assert.True(settings.IsConnected);
        Assert.Equal(4, settings.Bindings.Count);
        // The application filter starts with an "all applications" entry, followed by the apps
        // that own bindings.
        Assert.Equal(new[] { "Все приложения", "Koe", "Kumo" }, settings.Applications.Select(a => a.Name));
        Assert.Equal("Загружено горячих клавиш: 4", settings.StatusMessage);

        // Choosing an app id narrows Bindings to that app's rows, and an empty id shows all four
        // again.
        settings.SelectedApplicationId = "koe";
        Assert.Equal(new[] { "mute", "answer" }, settings.Bindings.Select(b => b.ActionId));
        settings.SelectedApplicationId = "";
        Assert.Equal(4, settings.Bindings.Count);
    }

    [Fact]
    public async Task SetHotkeyUpdatesTheRowOrShowsTheRefusal()
    {
        var settings = new SettingsViewModel(new KeyLinkManagerClient(_host.PipeName));
        await settings.RefreshAsync();
        var newTab = settings.Bindings.Single(b => b.ActionId == "new-tab");
        var screenshot = settings.Bindings.Single(b => b.ActionId == "screenshot");

        // Ctrl+Alt with key code 78 is accepted, and the row object itself is updated in place.
        await settings.SetHotkeyAsync(newTab, new HotkeyGesture(HotkeyModifiers.Control | HotkeyModifiers.Alt, 78));
        Assert.Equal(78, newTab.CurrentGesture.VirtualKeyCode);
        Assert.Equal("Комбинация для «Новая вкладка» обновлена", settings.StatusMessage);

        // Ctrl with key code 77 collides with one existing binding, so the row keeps its old code
        // 83 and the status reports one conflict.
        await settings.SetHotkeyAsync(screenshot, new HotkeyGesture(HotkeyModifiers.Control, 77));
        Assert.Equal(83, screenshot.CurrentGesture.VirtualKeyCode);
        Assert.Equal("Комбинация уже занята. Конфликтов: 1", settings.StatusMessage);
    }

    [Fact]
    public async Task NoHostLeavesThePageDisconnected()
    {
        // The GUID makes sure no host listens on this pipe, so the refresh fails and the page
        // stays disconnected.
        var settings = new SettingsViewModel(new KeyLinkManagerClient("KeyLink.None-" + Guid.NewGuid().ToString("N")));
        await settings.RefreshAsync();

        Assert.False(settings.IsConnected);
        Assert.StartsWith("Ошибка KeyLink:", settings.StatusMessage);
        // Once disconnected, SetHotkeyAsync refuses with the no-connection message.
        await settings.SetHotkeyAsync(new HotkeyBindingViewModel(new HotkeyBindingInfo(), null), new HotkeyGesture(HotkeyModifiers.None, 1));
        Assert.Equal("Нет подключения к KeyLink", settings.StatusMessage);
    }
}
