/*
 * Wraps a request, a response or an event, with MessageType as a string tag; nothing here enforces
 * that only one slot is set.
 */
namespace KeyLink.Protocol.Ipc
{
    public sealed class KeyLinkIpcMessage
    {
        public string MessageType { get; set; }
        public KeyLinkIpcRequest Request { get; set; }
        public KeyLinkIpcResponse Response { get; set; }
        public KeyLinkIpcEvent Event { get; set; }
    }
}
