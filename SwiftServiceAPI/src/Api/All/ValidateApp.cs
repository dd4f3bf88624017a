/*
 * Asks the pipe service whether an app id and build token pair is valid, sending it under category
 * app and route validate and returning the service's reply parsed as an ApiPipeResponse.
 */
using Newtonsoft.Json;
using Swift.Service.API.Configurate;
using System.Collections.Generic;
using System.Threading.Tasks;
using SwiftlyLinkService.Models;
using SwiftlyLinkService.Models.Pipe;
namespace Swift.Service.API.Api.All
{
    public class ValidateApp {
        public async Task<ApiPipeResponse> Check(string appId, string buildToken) {
            var pipeClient = new PipeClient(Config.PipeNameServer, Config.TimeoutConnection);
            //Route to api
            KeyValuePair<string, string> body = new KeyValuePair<string, string>(appId, buildToken);
            ApiPipeRequest apiPipeRequest = new ApiPipeRequest {
                Category = "app",
                Route = "validate",
                Body = JsonConvert.SerializeObject(body)
            };
            var res = await pipeClient.SendAsync(apiPipeRequest);
            return JsonConvert.DeserializeObject<ApiPipeResponse>(res);
        }
    }
}
