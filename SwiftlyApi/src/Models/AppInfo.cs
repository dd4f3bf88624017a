/*
 * App settings: HttpApiClient sends AppToken as its Bearer header, alongside the name, endpoint
 * and Pusher keys.
 */
namespace SwiftlyApi.Models
{
    public class AppInfo
    {
        public string Name { get; set; }
        public string Endpoint { get; set; }
        public string AppToken { get; set; }
        public PusherAppInfo PusherKeys { get; set; }
    }
}
