/*
 * Carries one binding conflict: the application and action involved, the scope, and the
 * modifier/key pair.
 */
namespace KeyLink.Protocol.Ipc
{
    public sealed class KeyLinkIpcConflict
    {
        public string ApplicationId { get; set; }
        public string ApplicationName { get; set; }
        public string ActionId { get; set; }
        public string ActionName { get; set; }

        public string Scope { get; set; }

        public int Modifiers { get; set; }
        public int VirtualKeyCode { get; set; }
    }
}
