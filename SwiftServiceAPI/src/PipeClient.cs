/*
 * Sends one request per connection to a named pipe on the local machine: it connects within the
 * timeout, writes the request as one JSON line, reads one line back and returns it unparsed.
 * Connect, write and read failures become a serialized BaseResponse with NOT_FOUND and the
 * exception message, so callers get a JSON string either way.
 */
using Newtonsoft.Json;
using Swift.Service.API.Interfaces;
using SwiftlyLinkService.Enums;
using SwiftlyLinkService.Models;
using SwiftlyLinkService.Models.Responce;
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;

namespace Swift.Service.API
{
    public class PipeClient : IPipeClient
    {
        private readonly string _pipeName;
        private readonly int _timeoutConnection;

        public PipeClient(string pipeName, int timeoutConnection = 1000)
        {
            _pipeName = pipeName;
            _timeoutConnection = timeoutConnection;
        }

        public async Task<string> SendAsync(ApiPipeRequest request)
        {
            var client = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
            try
            {
                // The timeout is in milliseconds, 1000 by default; if no server accepts in time,
                // the exception lands in the catch.
                await client.ConnectAsync(_timeoutConnection);

                // AutoFlush sends the request line at once; otherwise it could sit buffered while
                // the reader waits for a reply.
                var writer = new StreamWriter(client)
                {
                    AutoFlush = true
                };
                var reader = new StreamReader(client);

                string requestJson = JsonConvert.SerializeObject(request);
                await writer.WriteLineAsync(requestJson);

                // This is null if the service closes the pipe without replying; the catch below
                // then answers NOT_FOUND like any other failure.
                string response = await reader.ReadLineAsync();
                return response ?? throw new EndOfStreamException("Служба закрыла канал без ответа");
            }
            catch (Exception ex)
            {
                return JsonConvert.SerializeObject(new BaseResponse
                {
                    ResponceCode = StatusCode.NOT_FOUND,
                    ResponceMessage = ex.Message
                });
            }
            finally
            {
                // Runs after either return path, so the pipe handle is released even when the
                // fallback response was built.
                client.Close();
                client.Dispose();
            }
        }
    }
}
