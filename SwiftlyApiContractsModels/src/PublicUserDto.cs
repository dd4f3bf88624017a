/*
 * Carries a user's public profile fields and maps each to a snake_case JSON name through
 * Newtonsoft.Json attributes. The avatar setter expands a bare path into a full URL under a fixed
 * avatar base.
 */
using Newtonsoft.Json;
using System;

namespace Swiftly.Api.Contracts.Models
{
    /// <summary>
    /// User public data.
    /// </summary>
    public class PublicUserDto
    {
        /// <summary>
        /// User Id.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Status.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Nickname (public username).
        /// </summary>
        [JsonProperty("nickname")]
        public string Nickname { get; set; }

        /// <summary>
        /// Avatar path.
        /// </summary>
        private string avatar = "";
        /// <summary>
        /// The field starts as an empty string, and serialization reads the getter, so the JSON
        /// output holds the expanded URL.
        /// </summary>
        [JsonProperty("avatar_path")]
        public string Avatar
        {
            get
            {
                return avatar;
            }
            set
            {
                if (value != null)
                {
                    // This is a Contains test, not a prefix test, so a stored URL assigned back is
                    // kept unchanged and never gets the base twice.
                    if (value.Contains("https://avatars.example/api/koe"))
                    {
                        avatar = value;
                    }
                    else
                    {
                        // A value of "u1.png" becomes the base plus "/u1.png", and an empty string
                        // becomes the base followed by a slash.
                        avatar = "https://avatars.example/api/koe/" + value;
                    }
                }
                else
                {
                    // A null value is stored as null rather than the empty default.
                    avatar = null;
                }

            }
        }

        /// <summary>
        /// Creation date.
        /// </summary>
        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Last login date.
        /// </summary>
        [JsonProperty("last_login_at")]
        public DateTime LastLoginAt { get; set; }
    }
}
