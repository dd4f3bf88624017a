/*
 * Shared test plumbing. ApiServerFixture runs ApiServer on a free loopback port over the data.json
 * in the test output folder and hands out HttpApiClients bound to it. RecordingListener is a fake
 * HTTP endpoint that logs each request. TimeoutAfter bounds an await, so a lost reply fails a test
 * instead of hanging it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using SwiftlyApi.Clients;
using SwiftlyApi.Models;
using SwiftlyApiServer;

/// <summary>
/// The API stand-in on a free loopback port, with the data file shipped beside it.
/// </summary>
public sealed class ApiServerFixture : IDisposable
{
    public const string DemoEmail = "demo@swiftly.local";
    public const string DemoPassword = "demo123";

    /// <summary>
    /// Property initializers run before the constructor body, so the server starts on this address.
    /// </summary>
    public string BaseUrl { get; } = $"http://127.0.0.1:{FreePort()}/";
    public ApiServer Server { get; }

    public ApiServerFixture()
    {
        Server = new ApiServer(BaseUrl, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"));
        Server.Start();
    }

    public AppInfo Info(string appToken = "dev-app-token") => new AppInfo { Name = "SwiftHub", Endpoint = "swifthub", AppToken = appToken };

    public HttpApiClient Client(AppInfo info) => new HttpApiClient(new HttpClient { BaseAddress = new Uri(BaseUrl) }, info);

    /// <summary>
    /// Port 0 makes the system choose an unused port; the listener is then stopped so the caller
    /// can bind that port.
    /// </summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose() => Server.Dispose();
}

/// <summary>
/// A listener that records what arrives and answers {"id":1}, or 500 on a path with "fail".
/// </summary>
public sealed class RecordingListener : IDisposable
{
    private readonly HttpListener _listener = new HttpListener();
    public string BaseUrl { get; } = $"http://127.0.0.1:{ApiServerFixture.FreePort()}/";
    public List<(string Method, string Url, string Auth, string Body)> Requests { get; } = new List<(string, string, string, string)>();

    public RecordingListener()
    {
        _listener.Prefixes.Add(BaseUrl);
        _listener.Start();
        Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // Closing the listener in Dispose makes the pending wait throw, which ends the
                // loop.
                try { context = await _listener.GetContextAsync(); } catch { return; }
                string body;
                using (var reader = new StreamReader(context.Request.InputStream)) body = reader.ReadToEnd();
                // Entries are added from the background loop under a lock on the list itself.
                lock (Requests) Requests.Add((context.Request.HttpMethod, context.Request.Url.PathAndQuery, context.Request.Headers["Authorization"], body));
                var bytes = Encoding.UTF8.GetBytes("{\"id\":1}");
                context.Response.StatusCode = context.Request.Url.AbsolutePath.Contains("fail") ? 500 : 200;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        });
    }

    public void Dispose() => _listener.Close();
}

public static class TaskTimeout
{
    public static async Task<T> TimeoutAfter<T>(this Task<T> task, int milliseconds = 5000)
    {
        // If the delay finishes first, this throws TimeoutException without cancelling the task;
        // otherwise awaiting the task again yields its result or rethrows its exception.
        if (await Task.WhenAny(task, Task.Delay(milliseconds)) != task)
            throw new TimeoutException();
        return await task;
    }
}
