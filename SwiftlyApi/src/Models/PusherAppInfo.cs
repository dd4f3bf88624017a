/*
 * Pusher connection settings: the app key, the cluster name and whether encryption is used.
 */
namespace SwiftlyApi.Models
{
    public class PusherAppInfo
    {
        public string AppKey { get; set; }
        public string Cluster { get; set; }         // "eu", "us2", etc.
        public bool Encrypted { get; set; }
    }
}
