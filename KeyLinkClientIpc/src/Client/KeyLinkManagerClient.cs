/*
 * Provides the manager side of KeyLink over one KeyLinkIpcConnection. It reads and changes the
 * hotkey bindings the host holds, and it turns the host's wire records into HotkeyBindingInfo and
 * HotkeyGesture values. InitializeAsync opens the connection under ManagerApplicationId, and every
 * later request goes through SendAsync on that same connection. Events the host pushes come in
 * through the connection's EventReceived. They are passed on as BindingsChanged, using the same
 * ToBindingInfo conversion as GetAllBindingsAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using KeyLink.Abstractions.Contracts;
using KeyLink.Abstractions.Enums;
using KeyLink.Abstractions.Models;
using KeyLink.Client.Ipc;
using KeyLink.Protocol.Ipc;

namespace KeyLink.Client
{
    /// <summary>
    /// IKeyLinkManagerClient over one pipe connection to the KeyLink host.
    /// </summary>
    public sealed class KeyLinkManagerClient : IKeyLinkManagerClient, IDisposable
    {
        /// <summary>
        /// The id this client introduces itself with in the connect handshake.
        /// </summary>
        public const string ManagerApplicationId = "SwiftHub";

        private readonly KeyLinkIpcConnection _connection;

        public event EventHandler<HotkeyBindingsChangedEventArgs> BindingsChanged;

        public KeyLinkManagerClient(string pipeName = null)
        {
            // A null pipe name falls back to KeyLinkPipeDefaults.PipeName.
            _connection = new KeyLinkIpcConnection(pipeName ?? KeyLinkPipeDefaults.PipeName);
            _connection.EventReceived += OnEventReceived;
        }

        public Task InitializeAsync()
        {
            return _connection.ConnectAsync(ManagerApplicationId, CancellationToken.None);
        }

        public async Task<IReadOnlyList<HotkeyBindingInfo>> GetAllBindingsAsync()
        {
            var response = await SendAsync(new KeyLinkIpcRequest { Command = KeyLinkIpcCommands.GetAllBindings }).ConfigureAwait(false);
            // A failed read throws with the host's message, whereas the two setters return a
            // failure in their result instead.
            if (!response.Succeeded)
                throw new InvalidOperationException(response.ErrorMessage);
            return response.Bindings.Select(ToBindingInfo).ToList();
        }

        public Task<HotkeyUpdateResult> SetHotkeyAsync(string applicationId, string actionId, HotkeyGesture gesture)
        {
            return UpdateAsync(new KeyLinkIpcRequest
            {
                Command = KeyLinkIpcCommands.ManagerSetHotkey,
                ApplicationId = applicationId,
                ActionId = actionId,
                Modifiers = (int)gesture.Modifiers,
                VirtualKeyCode = gesture.VirtualKeyCode
            });
        }

        public Task<HotkeyUpdateResult> SetActionEnabledAsync(string applicationId, string actionId, bool isEnabled)
        {
            return UpdateAsync(new KeyLinkIpcRequest
            {
                Command = KeyLinkIpcCommands.ManagerSetActionEnabled,
                ApplicationId = applicationId,
                ActionId = actionId,
                IsEnabled = isEnabled
            });
        }

        public void Dispose()
        {
            _connection.Dispose();
        }

        /// <summary>
        /// Both setters use this. Failure is returned, not thrown, with the host's ErrorMessage as
        /// Message, and Conflicts is built from the response's conflict records. response.Conflicts
        /// is read on success too, so the host is expected to send a list, possibly empty, every
        /// time.
        /// </summary>
        private async Task<HotkeyUpdateResult> UpdateAsync(KeyLinkIpcRequest request)
        {
            var response = await SendAsync(request).ConfigureAwait(false);
            return new HotkeyUpdateResult
            {
                Succeeded = response.Succeeded,
                Message = response.ErrorMessage,
                Conflicts = response.Conflicts.Select(c => new HotkeyBindingInfo
                {
                    ApplicationId = c.ApplicationId,
                    ApplicationName = c.ApplicationName,
                    ActionId = c.ActionId,
                    ActionName = c.ActionName,
                    Scope = ParseScope(c.Scope),
                    CurrentGesture = ToGesture(c.Modifiers, c.VirtualKeyCode),
                    IsEnabled = true
                }).ToList()
            };
        }

        private Task<KeyLinkIpcResponse> SendAsync(KeyLinkIpcRequest request)
        {
            // No cancellation token is passed, so a request cannot be cancelled from this class.
            return _connection.SendRequestAsync(request, CancellationToken.None);
        }

        private void OnEventReceived(KeyLinkIpcEvent ipcEvent)
        {
            // Other event types are ignored, and nothing is raised when no handler is attached.
            if (ipcEvent.EventType == KeyLinkIpcEventTypes.BindingsChanged)
                BindingsChanged?.Invoke(this, new HotkeyBindingsChangedEventArgs(ipcEvent.Bindings.Select(ToBindingInfo).ToList()));
        }

        private static HotkeyBindingInfo ToBindingInfo(KeyLinkIpcBinding binding)
        {
            return new HotkeyBindingInfo
            {
                ApplicationId = binding.ApplicationId,
                ApplicationName = binding.ApplicationName,
                ActionId = binding.ActionId,
                ActionName = binding.ActionName,
                Description = binding.Description,
                Category = binding.Category,
                Scope = ParseScope(binding.Scope),
                DefaultGesture = ToGesture(binding.DefaultModifiers, binding.DefaultVirtualKeyCode),
                CurrentGesture = ToGesture(binding.Modifiers, binding.VirtualKeyCode),
                IsEnabled = binding.IsEnabled
            };
        }

        private static HotkeyGesture ToGesture(int modifiers, int virtualKeyCode)
        {
            // Casts the wire ints straight back: the modifier bits map one to one onto
            // HotkeyModifiers, and the key code is narrowed to 16 bits.
            return new HotkeyGesture((HotkeyModifiers)modifiers, (ushort)virtualKeyCode);
        }

        private static HotkeyScope ParseScope(string scope)
        {
            // Only the exact, case-sensitive text Local gives Local; anything else, such as local,
            // Global or null, gives Global.
            return string.Equals(scope, "Local", StringComparison.Ordinal) ? HotkeyScope.Local : HotkeyScope.Global;
        }
    }
}
