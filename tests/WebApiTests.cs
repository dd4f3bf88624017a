/*
 * Tests HttpApiClient against RecordingListener, which keeps the method, URL, Authorization header
 * and body of every request, and then tests the service classes against ApiServerFixture. The
 * client tests show how the two tokens travel: the app token as a Bearer Authorization header, and
 * the user token as user_token in the query of a GET with parameters or in the JSON or multipart
 * body of other verbs. WebApiJobsTests builds a fresh AppInfo and client for each test from the
 * fixture. The fixture and its server state, such as purchases marked as paid, are shared by the
 * whole class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Swiftly.Api.Applications.Events;
using Swiftly.Api.Applications.Models.Order;
using Swiftly.Api.Applications.Service;
using Swiftly.Api.Auth.Service;
using Swiftly.Api.Contracts.Applications.Models.ApplicationDetails;
using SwiftlyApi.Clients;
using SwiftlyApi.Exceptions;
using SwiftlyApi.Models;
using Xunit;

public class HttpApiClientTests : IDisposable
{
    /// <summary>
    /// A new listener per test instance, disposed with it, so Requests always starts at index 0 in
    /// each test.
    /// </summary>
    private readonly RecordingListener _listener = new RecordingListener();
    private readonly HttpApiClient _client;

    public HttpApiClientTests()
    {
        _client = new HttpApiClient(new HttpClient { BaseAddress = new Uri(_listener.BaseUrl) }, new AppInfo { AppToken = "app-1" });
        // The user token is set once here, and every request below depends on it.
        _client.SetAuthentication("user-1");
    }

    public void Dispose() => _listener.Dispose();

    [Fact]
    public async Task GetsCarryTheAppTokenAndTheUserTokenInTheQuery()
    {
        Assert.Equal(1, (await _client.GetAsync<OrderResponse>("orders/1")).Id);
        await _client.GetAsync<OrderResponse>("orders", new Dictionary<string, object> { { "page", 2 } });

        // Without a parameter dictionary the URL stays bare; with one, user_token is added after
        // the caller's parameters.
        Assert.Equal(("GET", "/orders/1", "Bearer app-1"), (_listener.Requests[0].Method, _listener.Requests[0].Url, _listener.Requests[0].Auth));
        Assert.Equal("/orders?page=2&user_token=user-1", _listener.Requests[1].Url);
    }

    [Fact]
    public async Task GetQueriesAreEncodedKeepTheTokenOffTheConsoleAndGoOutWithoutAnAppToken()
    {
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            await _client.GetAsync<OrderResponse>("search", new Dictionary<string, object> { { "q", "a b&c=d" } });
            // The Authorization header is cleared straight on the inner HttpClient, so the second
            // request goes out with no such header at all.
            _client._httpClient.DefaultRequestHeaders.Authorization = null;
            await _client.GetAsync<OrderResponse>("search", new Dictionary<string, object>());
        }
        finally
        {
            Console.SetOut(console);
        }

        // Query values are percent-encoded (space %20, & %26, = %3D), and the captured console
        // output must not contain the user token.
        Assert.Equal("/search?q=a%20b%26c%3Dd&user_token=user-1", _listener.Requests[0].Url);
        Assert.Null(_listener.Requests[1].Auth);
        Assert.DoesNotContain("user-1", output.ToString());
    }

    [Fact]
    public async Task BodiesCarryTheUserTokenUnlessTheCallerGaveOne()
    {
        await _client.PostAsync<OrderResponse>("orders", new Dictionary<string, object> { { "UserId", 5 } });
        await _client.PutAsync<OrderResponse>("orders/1", new Dictionary<string, object> { { "user_token", "other" } });
        var debug = await _client.DebugPostRequestAsync("debug", new Dictionary<string, object>());

        // Body keys are camel-cased (UserId becomes userId) and user_token is appended last; a
        // user_token given by the caller, as in the PUT, is kept unchanged.
        Assert.Equal("{\"userId\":5,\"user_token\":\"user-1\"}", _listener.Requests[0].Body);
        Assert.Equal(("PUT", "{\"user_token\":\"other\"}"), (_listener.Requests[1].Method, _listener.Requests[1].Body));
        // DebugPostRequestAsync returns the raw response body instead of a deserialized object.
        Assert.Equal("{\"id\":1}", debug);
    }

    [Fact]
    public async Task DeleteAndMultipartPost()
    {
        // DeleteAsync turns the response status into true or false instead of throwing, and it
        // sends the token as a JSON body.
        Assert.True(await _client.DeleteAsync("orders/1", new Dictionary<string, object>()));
        Assert.False(await _client.DeleteAsync("fail/1", new Dictionary<string, object>()));
        var content = new MultipartFormDataContent { { new StringContent("avatar"), "file" } };
        Assert.Equal(1, (await _client.PostMultipartAsync<OrderResponse>("upload", content)).Id);

        Assert.Equal(("DELETE", "{\"user_token\":\"user-1\"}"), (_listener.Requests[0].Method, _listener.Requests[0].Body));
        // Index 2 is the multipart upload, because the failed delete is Requests[1]; the token is
        // added as a form part named user_token.
        Assert.Contains("name=user_token", _listener.Requests[2].Body);
        Assert.Contains("user-1", _listener.Requests[2].Body);
    }

    [Fact]
    public async Task FailedStatusesBecomeApiException()
    {
        await Assert.ThrowsAsync<ApiException>(() => _client.GetAsync<OrderResponse>("fail"));
        await Assert.ThrowsAsync<ApiException>(() => _client.GetAsync<OrderResponse>("fail", new Dictionary<string, object>()));
        await Assert.ThrowsAsync<ApiException>(() => _client.PutAsync<OrderResponse>("fail", new Dictionary<string, object>()));
        await Assert.ThrowsAsync<ApiException>(() => _client.PostMultipartAsync<OrderResponse>("fail", new MultipartFormDataContent()));
        // POST reads whatever body comes back; only a body that is not T fails.
        Assert.Equal(1, (await _client.PostAsync<OrderResponse>("fail", new Dictionary<string, object>())).Id);
        // An int cannot be read from the object body the server returns, so this successful POST
        // still throws ApiException.
        await Assert.ThrowsAsync<ApiException>(() => _client.PostAsync<int>("orders", new Dictionary<string, object>()));
    }
}

public class WebApiJobsTests : IClassFixture<ApiServerFixture>
{
    private readonly ApiServerFixture _api;
    private readonly AppInfo _info;
    private readonly HttpApiClient _client;

    public WebApiJobsTests(ApiServerFixture api)
    {
        _api = api;
        _info = api.Info();
        _client = api.Client(_info);
    }

    private async Task<string> SignIn(string email = ApiServerFixture.DemoEmail, string password = ApiServerFixture.DemoPassword)
    {
        var response = await new AuthService(_client, _info).LoginAsync(email, password);
        return response.Data.Token;
    }

    [Fact]
    public async Task LoginStoresTheTokenForLaterCallsAndRefreshReplacesIt()
    {
        var auth = new AuthService(_client, _info);
        var wrong = await auth.LoginAsync(ApiServerFixture.DemoEmail, "nope");
        Assert.Null(wrong.Data);
        Assert.Equal("Неверный email или пароль", wrong.Message);
        // A failed login returns the server's message and leaves no token in the client.
        Assert.Null(_client.GetUserToken());

        var login = await auth.LoginAsync(ApiServerFixture.DemoEmail, ApiServerFixture.DemoPassword);
        Assert.Equal("demo", login.Data.User.Nickname);
        Assert.Equal(login.Data.Token, _client.GetUserToken());
        var library = await new ApplicationService(_client, _info).GetApplicationsInLibrary();
        Assert.Contains(library.Data, a => a.Guid == "kumo");

        // Refreshing issues a new token and replaces the stored one, after which the old token is
        // rejected with null Data.
        var refreshed = await auth.RefreshTokenAsync(login.Data.Token);
        Assert.NotEqual(login.Data.Token, refreshed.Data.Token);
        Assert.Equal(refreshed.Data.Token, _client.GetUserToken());
        Assert.Null((await auth.RefreshTokenAsync(login.Data.Token)).Data);
    }

    [Fact]
    public async Task WrongAppTokenIsRefused()
    {
        var client = _api.Client(_api.Info("bad"));
        var response = await new AuthService(client, _info).LoginAsync(ApiServerFixture.DemoEmail, ApiServerFixture.DemoPassword);
        Assert.Null(response.Data);
        // With a refused app token, login returns null Data, but the catalogue call throws
        // ApiException.
        await Assert.ThrowsAsync<ApiException>(() => new ApplicationService(client, _info).GetApplications("bririlin/shop"));
    }

    [Fact]
    public async Task ApplicationServiceListsCatalogueDetailsAndLibrary()
    {
        await SignIn();
        var service = new ApplicationService(_client, _info);

        var catalogue = await service.GetApplications("bririlin/shop");
        var detailed = await service.GetApplicationDetailed("kairo-pro");
        // This overload takes a user argument; every entry it returns is owned.
        var library = await service.GetApplicationsInLibrary("demo_user");

        // The catalogue keeps the server's order, and the first entry is already owned by the
        // signed-in account.
        Assert.Equal(new[] { "kumo", "koe", "kairo-pro" }, catalogue.Data.Select(a => a.Guid));
        Assert.True(catalogue.Data[0].IsHased);
        Assert.Equal(499, detailed.Data.Price);
        Assert.Equal("2.0.0", detailed.Data.Metadata.Version);
        Assert.Equal("Windows 10", detailed.Data.SystemRequirements.Minimum.Os);
        Assert.All(library.Data, a => Assert.True(a.IsHased));
    }

    [Fact]
    public async Task PurchaseAddsFreeAppsAndPaidOnesOnlyOncePaid()
    {
        // A second account is used, one that starts without the apps bought here.
        await SignIn("anna@swiftly.local", "anna-pass");
        var purchases = new PurchaseService(_client, _info);

        var free = await purchases.PurchaseApplication("koe");
        var unpaid = await purchases.PurchaseApplication("kairo-pro");
        Assert.True(free.Data.IsHased);
        Assert.Null(unpaid.Data);
        // An unpaid app gives null Data, and the HTTP status 402 is kept on the response.
        Assert.Equal(402, unpaid.StatusCode);

        // MarkPaid changes the shared fixture server; after it, the same purchase succeeds and the
        // library lists both apps in the order they were bought.
        _api.Server.MarkPaid("anna@swiftly.local", "kairo-pro");
        Assert.True((await purchases.PurchaseApplication("kairo-pro")).Data.IsHased);
        var library = await new ApplicationService(_client, _info).GetApplicationsInLibrary();
        Assert.Equal(new[] { "koe", "kairo-pro" }, library.Data.Select(a => a.Guid));
    }

    [Fact]
    public async Task DownloadWritesThePackageWithProgress()
    {
        var token = await SignIn();
        var downloads = new DownloadService(_client, _info);
        var progress = new List<DownloadProgressEventArgs>();
        var completed = new List<ApplicationResponse<string>>();
        downloads.DownloadProgressChanged += (s, e) => progress.Add(e);
        downloads.DownloadProgressCompleted += (s, e) => completed.Add(e);
        var app = new ApplicationResponse<string> { Guid = "kumo", Name = "Kumo" };
        var path = Path.GetTempFileName();

        // The user token is passed explicitly; the last progress event must report the written
        // file size and 100 percent, and completion fires once with the same app instance.
        await downloads.DownloadFileWithProgressAsync(null, app, token, path);

        Assert.True(new FileInfo(path).Length > 0);
        Assert.Equal(new FileInfo(path).Length, progress.Last().TotalBytes);
        Assert.Equal(100, progress.Last().ProgressPercentage);
        Assert.Same(app, Assert.Single(completed));
        // An app the account does not own makes the download throw ApiException, and its message
        // must not contain the token.
        var refused = await Assert.ThrowsAsync<ApiException>(() => downloads.DownloadFileWithProgressAsync(null, new ApplicationResponse<string> { Guid = "kairo-pro" }, token, path));
        Assert.DoesNotContain(token, refused.Message);
        File.Delete(path);
    }

    [Fact]
    public async Task ChannelAuthorizerSignsForSignedInUsers()
    {
        var token = await SignIn();
        var url = _api.BaseUrl + "swifthub/broadcasting/auth";

        // The reply's "auth" value is the key, a colon and the lowercase hex HMAC-SHA256 of
        // "socketId:channel", recomputed below with the fixture's key and secret.
        var reply = new BearerTokenAuthorizer("dev-app-token", token, url).Authorize("private-chat", "123.456");

        string expected;
        using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes("local-secret")))
            expected = "local-key:" + BitConverter.ToString(hmac.ComputeHash(Encoding.UTF8.GetBytes("123.456:private-chat"))).Replace("-", "").ToLowerInvariant();
        Assert.Equal(expected, (string)JObject.Parse(reply)["auth"]);
        // An unknown user token makes the authorizer throw HttpRequestException rather than
        // ApiException.
        Assert.Throws<HttpRequestException>(() => new BearerTokenAuthorizer("dev-app-token", "unknown", url).Authorize("private-chat", "1.2"));
    }
}
