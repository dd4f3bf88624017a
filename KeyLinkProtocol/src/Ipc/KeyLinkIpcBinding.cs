/*
 * Carries one action's binding: the owning application, the action's descriptive fields, a default
 * and a current modifier/key pair, and an enabled flag. Events and responses hold these in lists.
 */
namespace KeyLink.Protocol.Ipc
{
    public sealed class KeyLinkIpcBinding
    {
        public string ApplicationId { get; set; }
        public string ApplicationName { get; set; }

        public string ActionId { get; set; }
        public string ActionName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string Scope { get; set; }

        public int DefaultModifiers { get; set; }
        public int DefaultVirtualKeyCode { get; set; }

        /// <summary>
        /// The current pair sits beside the default pair, so both values can be sent together.
        /// </summary>
        public int Modifiers { get; set; }
        public int VirtualKeyCode { get; set; }

        public bool IsEnabled { get; set; }
    }
}
