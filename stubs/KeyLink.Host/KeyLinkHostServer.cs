// Stand-in for the KeyLink hotkey host: a pipe server holding the bindings of the manifests it was
// started with. It answers the connect handshake and the manager commands the KeyLink client
// sends, and pushes bindings.changed to every connected client after a change.
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using KeyLink.Protocol.Ipc;
using KeyLink.Protocol.Manifest;
using Newtonsoft.Json;

namespace KeyLink.Host
{
    public class KeyLinkHostServer : IDisposable
    {
        private static readonly string[] ModifierNames = { "Alt", "Control", "Shift", "Windows" };

        private readonly string _pipeName;
        private readonly List<KeyLinkIpcBinding> _bindings;
        private readonly List<Client> _clients = new List<Client>();
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();

        public KeyLinkHostServer(string pipeName, IEnumerable<KeyLinkManifest> manifests)
        {
            _pipeName = pipeName;
            _bindings = manifests.SelectMany(m => m.Actions.Select(a => new KeyLinkIpcBinding
            {
                ApplicationId = m.ApplicationId,
                ApplicationName = m.ApplicationName,
                ActionId = a.Id,
                ActionName = a.Name,
                Description = a.Description,
                Category = a.Category,
                Scope = a.Scope,
                DefaultModifiers = ToModifiers(a.DefaultGesture.Modifiers),
                DefaultVirtualKeyCode = a.DefaultGesture.VirtualKeyCode,
                Modifiers = ToModifiers(a.DefaultGesture.Modifiers),
                VirtualKeyCode = a.DefaultGesture.VirtualKeyCode,
                IsEnabled = a.EnabledByDefault
            })).ToList();
        }

        public void Start()
        {
            Task.Run(AcceptLoop);
        }

        public void Dispose()
        {
            _stop.Cancel();
            lock (_clients)
                foreach (var client in _clients) client.Pipe.Dispose();
        }

        /// <summary>
        /// Bit values of the manifest's modifier names: Alt 1, Control 2, Shift 4, Windows 8.
        /// </summary>
        private static int ToModifiers(IEnumerable<string> names)
        {
            return names.Aggregate(0, (bits, name) => bits | (1 << Array.IndexOf(ModifierNames, name)));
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
                _ = Task.Run(() => Serve(new Client { Pipe = pipe }));
            }
        }

        private async Task Serve(Client client)
        {
            try
            {
                var hello = await KeyLinkIpcMessageCodec.ReadRequestAsync(client.Pipe, _stop.Token);
                var accepted = hello != null && hello.Command == KeyLinkIpcCommands.Connect && !string.IsNullOrWhiteSpace(hello.ApplicationId);
                await KeyLinkIpcMessageCodec.WriteResponseAsync(client.Pipe, new KeyLinkIpcResponse
                {
                    RequestId = hello?.RequestId,
                    Succeeded = accepted,
                    ErrorCode = accepted ? null : "handshake_required",
                    ErrorMessage = accepted ? null : "The first request must be connect with an application id.",
                    HostVersion = "stand-in"
                }, _stop.Token);
                if (!accepted)
                    return;

                lock (_clients) _clients.Add(client);
                while (true)
                {
                    var message = await KeyLinkIpcMessageCodec.ReadMessageAsync(client.Pipe, _stop.Token);
                    if (message == null)
                        break;
                    if (message.MessageType != KeyLinkIpcMessageTypes.Request || message.Request == null)
                        continue;
                    bool changed;
                    var response = Process(message.Request, out changed);
                    await client.SendAsync(new KeyLinkIpcMessage { MessageType = KeyLinkIpcMessageTypes.Response, Response = response });
                    if (changed)
                        await BroadcastAsync();
                }
            }
            catch (Exception)
            {
                // A client that went away or sent a broken frame is dropped.
            }
            finally
            {
                lock (_clients) _clients.Remove(client);
                client.Pipe.Dispose();
            }
        }

        private KeyLinkIpcResponse Process(KeyLinkIpcRequest request, out bool changed)
        {
            changed = false;
            var response = new KeyLinkIpcResponse { RequestId = request.RequestId, Succeeded = true };
            lock (_bindings)
            {
                if (request.Command == KeyLinkIpcCommands.Ping)
                    return response;
                if (request.Command == KeyLinkIpcCommands.GetAllBindings)
                {
                    response.Bindings = Snapshot();
                    return response;
                }
                if (request.Command != KeyLinkIpcCommands.ManagerSetHotkey && request.Command != KeyLinkIpcCommands.ManagerSetActionEnabled)
                    return Fail(response, "unknown_command", "Unknown command: " + request.Command);

                var binding = _bindings.FirstOrDefault(b => b.ApplicationId == request.ApplicationId && b.ActionId == request.ActionId);
                if (binding == null)
                    return Fail(response, "not_found", $"No action {request.ActionId} in {request.ApplicationId}.");

                if (request.Command == KeyLinkIpcCommands.ManagerSetActionEnabled)
                    binding.IsEnabled = request.IsEnabled;
                else
                {
                    var conflicts = request.VirtualKeyCode == 0 ? new List<KeyLinkIpcBinding>() : _bindings.Where(b => b != binding && b.IsEnabled && b.Scope == binding.Scope
                        && b.Modifiers == request.Modifiers && b.VirtualKeyCode == request.VirtualKeyCode).ToList();
                    if (conflicts.Count > 0)
                    {
                        response.Conflicts = conflicts.Select(c => new KeyLinkIpcConflict
                        {
                            ApplicationId = c.ApplicationId,
                            ApplicationName = c.ApplicationName,
                            ActionId = c.ActionId,
                            ActionName = c.ActionName,
                            Scope = c.Scope,
                            Modifiers = c.Modifiers,
                            VirtualKeyCode = c.VirtualKeyCode
                        }).ToList();
                        return Fail(response, "conflict", "Комбинация уже занята");
                    }
                    binding.Modifiers = request.Modifiers;
                    binding.VirtualKeyCode = request.VirtualKeyCode;
                }
                changed = true;
                return response;
            }
        }

        private static KeyLinkIpcResponse Fail(KeyLinkIpcResponse response, string code, string message)
        {
            response.Succeeded = false;
            response.ErrorCode = code;
            response.ErrorMessage = message;
            return response;
        }

        private List<KeyLinkIpcBinding> Snapshot()
        {
            lock (_bindings)
                return JsonConvert.DeserializeObject<List<KeyLinkIpcBinding>>(JsonConvert.SerializeObject(_bindings));
        }

        private async Task BroadcastAsync()
        {
            var message = new KeyLinkIpcMessage
            {
                MessageType = KeyLinkIpcMessageTypes.Event,
                Event = new KeyLinkIpcEvent
                {
                    EventId = Guid.NewGuid().ToString("N"),
                    EventType = KeyLinkIpcEventTypes.BindingsChanged,
                    TriggeredAtUtcTicks = DateTime.UtcNow.Ticks,
                    Bindings = Snapshot()
                }
            };
            Client[] clients;
            lock (_clients) clients = _clients.ToArray();
            foreach (var client in clients)
            {
                try { await client.SendAsync(message); }
                catch (Exception) { /* the client's own loop drops it */ }
            }
        }

        private sealed class Client
        {
            private readonly SemaphoreSlim _writeLock = new SemaphoreSlim(1, 1);
            public NamedPipeServerStream Pipe;

            public async Task SendAsync(KeyLinkIpcMessage message)
            {
                await _writeLock.WaitAsync();
                try { await KeyLinkIpcMessageCodec.WriteMessageAsync(Pipe, message, CancellationToken.None); }
                finally { _writeLock.Release(); }
            }
        }
    }
}
