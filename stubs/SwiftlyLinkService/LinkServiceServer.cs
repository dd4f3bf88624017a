// Stand-in for the SwiftlyLink Windows service: a pipe server reading one JSON request line per
// connection and writing one reply line, for the routes its clients send.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SwiftEncryption.Encryption;
using SwiftlyLinkService.Enums;
using SwiftlyLinkService.Models;
using SwiftlyLinkService.Models.Pipe;

namespace SwiftlyLinkService
{
    public class LinkServiceServer : IDisposable
    {
        private readonly string _pipeName;
        private readonly IDictionary<string, string> _users;
        private readonly IDictionary<string, string> _apps;
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();

        /// <param name="users">login to password</param>
        /// <param name="apps">app id to build token</param>
        public LinkServiceServer(string pipeName, IDictionary<string, string> users, IDictionary<string, string> apps)
        {
            _pipeName = pipeName;
            _users = users;
            _apps = apps;
        }

        public void Start()
        {
            Task.Run(AcceptLoop);
        }

        public void Dispose()
        {
            _stop.Cancel();
        }

        private async Task AcceptLoop()
        {
            while (!_stop.IsCancellationRequested)
            {
                var pipe = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                try
                {
                    await pipe.WaitForConnectionAsync(_stop.Token);
                }
                catch (Exception)
                {
                    pipe.Dispose();
                    return;
                }
                _ = Task.Run(() => Serve(pipe));
            }
        }

        private async Task Serve(NamedPipeServerStream pipe)
        {
            using (pipe)
            {
                var reader = new StreamReader(pipe);
                var writer = new StreamWriter(pipe) { AutoFlush = true };
                var line = await reader.ReadLineAsync();
                ApiPipeResponse reply;
                try
                {
                    reply = Route(JsonConvert.DeserializeObject<ApiPipeRequest>(line ?? ""));
                }
                catch (Exception ex)
                {
                    reply = new ApiPipeResponse { ResponceCode = StatusCode.NOT_FOUND, ResponceMessage = ex.Message };
                }
                await writer.WriteLineAsync(JsonConvert.SerializeObject(reply));
                // Returns once the client has closed its end, so the reply has been read.
                await reader.ReadToEndAsync();
            }
        }

        private ApiPipeResponse Route(ApiPipeRequest request)
        {
            switch (request?.Category + "/" + request?.Route)
            {
                case "auth/login":
                    var login = JsonConvert.DeserializeObject<LoginRequest>(request.Body);
                    var username = EncryptionHelper.Decrypt(login.Username).Data;
                    var password = EncryptionHelper.Decrypt(login.Password).Data;
                    return _users.TryGetValue(username, out var known) && known == password
                        ? Reply(StatusCode.OK, "Вход выполнен")
                        : Reply(StatusCode.UNAUTHORIZED, "Неверный логин или пароль");
                case "app/validate":
                    var pair = JsonConvert.DeserializeObject<KeyValuePair<string, string>>(request.Body);
                    return pair.Key != null && _apps.TryGetValue(pair.Key, out var token) && token == pair.Value
                        ? Reply(StatusCode.OK, "Приложение подтверждено")
                        : Reply(StatusCode.UNAUTHORIZED, "Приложение не подтверждено");
                default:
                    return Reply(StatusCode.NOT_FOUND, "Маршрут не найден");
            }
        }

        private static ApiPipeResponse Reply(StatusCode code, string message) => new ApiPipeResponse { ResponceCode = code, ResponceMessage = message };
    }
}
