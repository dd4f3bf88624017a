using Newtonsoft.Json;

namespace Swiftly.Api.Contracts.Models
{
    /// <summary>
    /// User private data.
    /// </summary>
    public class PrivateUserDto : PublicUserDto
    {
        /// <summary>
        /// Username.
        /// </summary>
        [JsonProperty("username")]
        public string UserName { get; set; }

        /// <summary>
        /// Email.
        /// </summary>
        [JsonProperty("email")]
        public string Email { get; set; }

        /// <summary>
        /// IP Address (local).
        /// </summary>
        [JsonProperty("local_address")]
        public string LocalAddress { get; set; }
    }
}
