/*
 * Uses one flat shape for every request. Fields a command does not use keep their defaults: null
 * strings, zero integers and false.
 */
namespace KeyLink.Protocol.Ipc
{
    public sealed class KeyLinkIpcRequest
    {
        public string RequestId { get; set; }
        public string Command { get; set; }

        public string ExecutablePath { get; set; }

        public string ApplicationId { get; set; }
        public string ActionId { get; set; }

        public int Modifiers { get; set; }
        public int VirtualKeyCode { get; set; }

        public bool IsEnabled { get; set; }
    }
}
