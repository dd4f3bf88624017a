/*
 * Holds command names as lowercase snake_case string constants. Being const, the values are
 * compiled into every referencing assembly, so changing one needs those assemblies rebuilt.
 */
namespace KeyLink.Protocol.Ipc
{
    public static class KeyLinkIpcCommands
    {
        public const string Connect = "connect";
        public const string Ping = "ping";

        public const string RegisterManifest = "register_manifest";
        public const string SetHotkey = "set_hotkey";
        public const string SetActionEnabled = "set_action_enabled";
        public const string GetBindings = "get_bindings";
        public const string GetAllBindings = "get_all_bindings";
        /// <summary>
        /// These manager-prefixed names are separate strings from SetHotkey and SetActionEnabled,
        /// so they never match them.
        /// </summary>
        public const string ManagerSetHotkey = "manager_set_hotkey";
        public const string ManagerSetActionEnabled = "manager_set_action_enabled";
    }
}
