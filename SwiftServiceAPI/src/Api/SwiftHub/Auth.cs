/*
 * Sends a login attempt to the pipe service under category auth and route login and returns the
 * reply parsed as an ApiPipeResponse; both credentials are encrypted with EncryptionHelper before
 * they go into the JSON body.
 */
using Newtonsoft.Json;
using Swift.Service.API.Configurate;
using SwiftEncryption.Encryption;
using System.Threading.Tasks;
using SwiftlyLinkService.Models;
using SwiftlyLinkService.Models.Pipe;
namespace Swift.Service.API.Api.SwiftHub
{
    public class Auth {
        public async Task<ApiPipeResponse> Login(string login, string password) {
            var pipeClient = new PipeClient(Config.PipeNameServer, Config.TimeoutConnection);
            //Route to api
            string loginEncrypted = EncryptionHelper.Encrypt(login).Data;
            string passwordEncrypted = EncryptionHelper.Encrypt(password).Data;
            ApiPipeRequest apiPipeRequest = new ApiPipeRequest {
                Category = "auth",
                Route = "login",
                Body = JsonConvert.SerializeObject(
                    new LoginRequest {
                        Username = loginEncrypted,
                        Password = passwordEncrypted
                    }   
                )
            };
            var res = await pipeClient.SendAsync(apiPipeRequest);
            return JsonConvert.DeserializeObject<ApiPipeResponse>(res);
        }
    }
}
