// Stand-in for the SwiftlyLink Windows service: the wire models its pipe clients (006) use.
namespace SwiftlyLinkService.Enums
{
    public enum StatusCode
    {
        OK,
        UNAUTHORIZED,
        NOT_FOUND
    }
}

namespace SwiftlyLinkService.Models.Responce
{
    using SwiftlyLinkService.Enums;

    public class BaseResponse
    {
        public StatusCode ResponceCode { get; set; }
        public string ResponceMessage { get; set; }
    }
}

namespace SwiftlyLinkService.Models
{
    using SwiftlyLinkService.Models.Responce;

    /// <summary>
    /// One request line: the route is Category/Route, and Body is the route's own JSON.
    /// </summary>
    public class ApiPipeRequest
    {
        public string Category { get; set; }
        public string Route { get; set; }
        public string Body { get; set; }
    }

    /// <summary>
    /// The service's reply line; it has the fields of the BaseResponse a client writes on failure.
    /// </summary>
    public class ApiPipeResponse : BaseResponse
    {
    }
}

namespace SwiftlyLinkService.Models.Pipe
{
    /// <summary>
    /// Both values travel encrypted with the machine's EncryptionHelper key.
    /// </summary>
    public class LoginRequest
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
