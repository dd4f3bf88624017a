// Stand-in for the Pusher client library (not served here): only the channel authorizer
// contract that SwiftlyApi's BearerTokenAuthorizer implements.
namespace PusherClient
{
    public interface IAuthorizer
    {
        string Authorize(string channelName, string socketId);
    }
}
