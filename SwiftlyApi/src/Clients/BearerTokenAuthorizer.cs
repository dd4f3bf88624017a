/*
 * Answers Pusher's channel authorization by POSTing the channel name, socket id and stored user
 * token as a URL-encoded form to the broadcast-auth URL, with the app token as a Bearer header. It
 * returns the response body as the authorization string.
 */
using PusherClient;
using System.Net.Http;
using System.Collections.Generic;

namespace SwiftlyApi.Clients
{
    public class BearerTokenAuthorizer : IAuthorizer
    {
        private readonly string _appToken;           // Authorization Bearer
        private readonly string _userToken;          // user_token
        private readonly string _urlBroadcastAuth;

        public BearerTokenAuthorizer(string appToken, string userToken, string urlBroadcastAuth)
        {
            _appToken = appToken;
            _userToken = userToken;
            _urlBroadcastAuth = urlBroadcastAuth;
        }

        public string Authorize(string channelName, string socketId)
        {
            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Add("Authorization", $"Bearer {_appToken}");

                var content = new FormUrlEncodedContent(new[]
                {
                    new KeyValuePair<string,string>("channel_name", channelName),
                    new KeyValuePair<string,string>("socket_id", socketId),
                    new KeyValuePair<string,string>("user_token", _userToken)
                });

                // Blocks on the async call through .Result. A non-success status throws from
                // EnsureSuccessStatusCode, and no JSON is parsed here.
                var response = httpClient.PostAsync(_urlBroadcastAuth, content).Result;
                response.EnsureSuccessStatusCode();

                return response.Content.ReadAsStringAsync().Result;
            }
        }
    }
}
