/*
 * Generic Pusher message holding an event name, a typed data payload and the channel.
 */
namespace SwiftlyApi.Models
{
    public class PusherEnvelope<T>
    {
        public string @event { get; set; }
        public T data { get; set; }
        public string channel { get; set; }
    }
}
