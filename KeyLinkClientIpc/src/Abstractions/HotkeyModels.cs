using System;
using System.Collections.Generic;
using KeyLink.Abstractions.Enums;

namespace KeyLink.Abstractions.Models
{
    /// <summary>
    /// A key with its modifiers; a virtual-key code of 0 means no key is assigned.
    /// </summary>
    public sealed class HotkeyGesture
    {
        public HotkeyGesture(HotkeyModifiers modifiers, ushort virtualKeyCode)
        {
            Modifiers = modifiers;
            VirtualKeyCode = virtualKeyCode;
        }

        public HotkeyModifiers Modifiers { get; }
        public ushort VirtualKeyCode { get; }
    }

    /// <summary>
    /// One application action and the gesture bound to it.
    /// </summary>
    public sealed class HotkeyBindingInfo
    {
        public string ApplicationId { get; set; }
        public string ApplicationName { get; set; }
        public string ActionId { get; set; }
        public string ActionName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public HotkeyScope Scope { get; set; }
        public HotkeyGesture DefaultGesture { get; set; }
        public HotkeyGesture CurrentGesture { get; set; }
        public bool IsEnabled { get; set; }
    }

    /// <summary>
    /// The host's answer to a change; on a refused gesture, Conflicts lists the bindings that hold
    /// it.
    /// </summary>
    public sealed class HotkeyUpdateResult
    {
        public bool Succeeded { get; set; }
        public string Message { get; set; }
        public IReadOnlyList<HotkeyBindingInfo> Conflicts { get; set; } = new HotkeyBindingInfo[0];
    }

    public sealed class HotkeyBindingsChangedEventArgs : EventArgs
    {
        public HotkeyBindingsChangedEventArgs(IReadOnlyList<HotkeyBindingInfo> bindings)
        {
            Bindings = bindings;
        }

        public IReadOnlyList<HotkeyBindingInfo> Bindings { get; }
    }
}
