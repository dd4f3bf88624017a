/*
 * Holds the program's shared API client, the services built on it and the values read from
 * appSettings, all as static members. The static constructor runs once, on first use of the class,
 * and calls Configure only when ApiBaseUrl is set. Until Configure runs, the client and the
 * services are null. Configure replaces all five objects together, so they always share one
 * HttpApiClient and one AppInfo.
 */
using System.Configuration;
using Swiftly.Api.Applications.Service;
using Swiftly.Api.Auth.Service;
using Swiftly.Api.Contracts.Applications.Models.ApplicationDetails;
using SwiftHub.Models;
using SwiftHub.Models.User;
using SwiftlyApi.Clients;
using SwiftlyApi.Models;

namespace SwiftHub.AppDefault;

/// <summary>
/// The program's shared state: one HttpApiClient with the services built on it, and the paths
/// and URLs from App.config's appSettings.
/// </summary>
public static class AppDefault
{
    public static HttpApiClient ApiClient { get; private set; }
    public static AuthService AuthService { get; private set; }
    public static ApplicationService ApplicationService { get; private set; }
    public static PurchaseService PurchaseService { get; private set; }
    public static DownloadService DownloadService { get; private set; }

    public static string AppPathInstall { get; set; }
    public static string ValidatorPath { get; set; }
    public static string CurrencyRatesUrl { get; set; }

    public static UserData User { get; set; } = new UserData();
    public static CurrencyExchangeRate CurrencyExchangeRate { get; set; }

    /// <summary>
    /// Raised with an application that has just entered the user's library.
    /// </summary>
    public static event EventHandler<ApplicationDetailedResponse<string>> AddNewApplication;

    static AppDefault()
    {
        var settings = ConfigurationManager.AppSettings;
        AppPathInstall = Environment.ExpandEnvironmentVariables(settings["AppPathInstall"] ?? "");
        // A relative ValidatorPath is resolved against the program folder, so tools\v.exe under
        // C:\App\ gives C:\App\tools\v.exe. An absolute path is kept as it is, and a missing or
        // empty setting gives null.
        ValidatorPath = string.IsNullOrEmpty(settings["ValidatorPath"]) ? null : Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, settings["ValidatorPath"]));
        CurrencyRatesUrl = settings["CurrencyRatesUrl"];
        if (!string.IsNullOrEmpty(settings["ApiBaseUrl"]))
            Configure(settings["ApiBaseUrl"], settings["AppToken"], settings["AppEndpoint"]);
    }

    /// <summary>
    /// Builds the client and services for the API at apiBaseUrl (ending with "/").
    /// </summary>
    public static void Configure(string apiBaseUrl, string appToken, string endpoint)
    {
        var appInfo = new AppInfo { Name = "SwiftHub", Endpoint = endpoint, AppToken = appToken };
        ApiClient = new HttpApiClient(new HttpClient { BaseAddress = new Uri(apiBaseUrl) }, appInfo);
        AuthService = new AuthService(ApiClient, appInfo);
        ApplicationService = new ApplicationService(ApiClient, appInfo);
        PurchaseService = new PurchaseService(ApiClient, appInfo);
        DownloadService = new DownloadService(ApiClient, appInfo);
    }

    public static void OnAddNewApplication(ApplicationDetailedResponse<string> application)
    {
        // The sender is null because the event is static.
        AddNewApplication?.Invoke(null, application);
    }
}
