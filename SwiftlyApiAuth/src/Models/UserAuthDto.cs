/*
 * Response payload pairing an issued token with the signed-in user's details.
 */
using Swiftly.Api.Contracts.Models;

namespace Swiftly.Api.Auth.Models
{
    public class UserAuthDto
    {
        public string Token { get; set; }
        public PrivateUserDto User { get; set; }
    }
}
