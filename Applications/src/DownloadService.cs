/*
 * Streams an application's file from the store's download endpoint to a local path, raising a
 * progress event after each chunk and a completion event at the end. It reuses the HttpClient held
 * inside the injected HttpApiClient, so any other IApiClient implementation is rejected before a
 * request is sent. The response is read from the headers onward, so the body is copied through an
 * 80 KB buffer rather than loaded whole. The completion event fires only after both streams are
 * closed and never after a failure.
 */
using SwiftlyApi.Clients;
using SwiftlyApi.Exceptions;
using SwiftlyApi.Interfaces;
using SwiftlyApi.Models;
using Swiftly.Api.Applications.Events;
using Swiftly.Api.Applications.Models.Order;
using Swiftly.Api.Contracts.Applications.Models.ApplicationDetails;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

public class DownloadService
{
    private readonly IApiClient _apiClient;
    private readonly AppInfo _appInfo;
    public event EventHandler<DownloadProgressEventArgs> DownloadProgressChanged;
    public event EventHandler<ApplicationResponse<string>> DownloadProgressCompleted;
    public DownloadService(IApiClient apiClient, AppInfo appInfo)
    {
        _apiClient = apiClient;
        _appInfo = appInfo;
    }
    public async Task DownloadFileWithProgressAsync(
        string appEndpoint,
        ApplicationResponse<string> application,
        string userToken,
        string savePath,
        CancellationToken cancellationToken = default)
    {
        // A null appEndpoint falls back to _appInfo.Endpoint. The user token travels URL-encoded in
        // the query string.
        var downloadPath = $"{appEndpoint ?? _appInfo.Endpoint}/download/{application.Guid}";
        var endpoint = $"{downloadPath}?user_token={Uri.EscapeDataString($"{userToken}")}";

        // Reaches into HttpApiClient for its underlying HttpClient; another IApiClient type or a
        // null inner client both yield null here.
        var httpClient = (_apiClient as HttpApiClient)?._httpClient;
        if (httpClient == null)
            throw new InvalidOperationException("IApiClient должен быть HttpApiClient");

        Console.WriteLine(httpClient.BaseAddress + downloadPath);


        try
        {
            // Выполняем GET-запрос и читаем заголовки сразу
            using var response = await httpClient.GetAsync(endpoint, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
            // A non-success status throws before File.Create runs, so a failed request leaves no
            // file behind.
            response.EnsureSuccessStatusCode();

            // Null when the server sends no length, which makes percent and remaining null in
            // every progress event.
            var totalBytes = response.Content.Headers.ContentLength;
            // ReadAsync may fill less than this per call; only readCount bytes are written.
            var buffer = new byte[81920];
            long totalRead = 0;
            var stopwatch = Stopwatch.StartNew();

            using (var fileStream = File.Create(savePath))
            using (var httpStream = await response.Content.ReadAsStreamAsync())
            {
                int readCount;
                while ((readCount = await httpStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
                {
                    fileStream.Write(buffer, 0, readCount);
                    totalRead += readCount;

                    var elapsed = stopwatch.Elapsed;
                    // Average over the whole download, not the last chunk: 4,000,000 bytes after 2
                    // s gives 2,000,000 B/s.
                    double? speed = elapsed.TotalSeconds > 0 ? totalRead / elapsed.TotalSeconds : null;
                    double? percent = totalBytes.HasValue ? (totalRead / (double)totalBytes.Value) * 100 : null;
                    // With 10,000,000 total, 4,000,000 read at 2,000,000 B/s, this gives 3 s.
                    TimeSpan? remaining = (speed.HasValue && totalBytes.HasValue)
                        ? TimeSpan.FromSeconds((totalBytes.Value - totalRead) / speed.Value)
                        : null;

                    // Handlers run synchronously before the next read, so a slow handler slows the
                    // download and a throwing one ends it through the catch below.
                    DownloadProgressChanged?.Invoke(
                        this,
                        new DownloadProgressEventArgs(
                            totalBytes, totalRead, percent, speed, elapsed, remaining, application)
                    );
                }
            }
            stopwatch.Stop();
            DownloadProgressCompleted?.Invoke(this, application);

        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            // Cancellation and HTTP status errors land here too, so callers see them as
            // ApiException with the original as inner exception. Like the printed URL, the
            // message leaves out the query string with the user token.
            throw new ApiException($"Download failed: {downloadPath}", ex);
        }
    }
}
