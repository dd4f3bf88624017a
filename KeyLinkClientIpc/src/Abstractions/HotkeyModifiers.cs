using System;

namespace KeyLink.Abstractions.Enums
{
    /// <summary>
    /// Modifier keys of a gesture. The values travel as integers in the IPC protocol.
    /// </summary>
    [Flags]
    public enum HotkeyModifiers
    {
        None = 0,
        Alt = 1,
        Control = 2,
        Shift = 4,
        Windows = 8
    }

    /// <summary>
    /// Where a hotkey works: everywhere, or only while its application is focused.
    /// </summary>
    public enum HotkeyScope
    {
        Global,
        Local
    }
}
