/*
 * Contract for sending one request over the pipe and receiving raw reply text.
 */
using SwiftlyLinkService.Models;
using System.Threading.Tasks;
namespace Swift.Service.API.Interfaces
{
    public interface IPipeClient
    {
        Task<string> SendAsync(ApiPipeRequest request);
    }
}
