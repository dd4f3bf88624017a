using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using KeyLink.Abstractions.Models;

namespace KeyLink.Abstractions.Contracts
{
    /// <summary>
    /// What a hotkey manager screen needs from the KeyLink host: every application's bindings,
    /// and changing a gesture or turning an action on and off.
    /// </summary>
    public interface IKeyLinkManagerClient
    {
        /// <summary>
        /// Raised with the full list whenever the host reports a change, from any client.
        /// </summary>
        event EventHandler<HotkeyBindingsChangedEventArgs> BindingsChanged;

        Task InitializeAsync();

        Task<IReadOnlyList<HotkeyBindingInfo>> GetAllBindingsAsync();

        Task<HotkeyUpdateResult> SetHotkeyAsync(string applicationId, string actionId, HotkeyGesture gesture);

        Task<HotkeyUpdateResult> SetActionEnabledAsync(string applicationId, string actionId, bool isEnabled);
    }
}
