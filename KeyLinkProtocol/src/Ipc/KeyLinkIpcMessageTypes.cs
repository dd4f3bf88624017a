/*
 * Holds the values for KeyLinkIpcMessage.MessageType as lowercase string constants.
 */
namespace KeyLink.Protocol.Ipc
{
    public static class KeyLinkIpcMessageTypes
    {
        public const string Request = "request";
        public const string Response = "response";
        public const string Event = "event";
    }
}
