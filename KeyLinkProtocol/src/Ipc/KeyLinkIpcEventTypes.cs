/*
 * Holds event-type names as dot-separated string constants.
 */
namespace KeyLink.Protocol.Ipc
{
    public static class KeyLinkIpcEventTypes
    {
        public const string HotkeyPressed = "hotkey.pressed";
        public const string BindingsChanged = "bindings.changed";
    }
}
