/*
 * Maps the JSON "id" field of an order reply to Id.
 */
using Newtonsoft.Json;

namespace Swiftly.Api.Applications.Models.Order
{
    public class OrderResponse
    {
        [JsonProperty("id")]
        public int Id { get; set; }
    }
}
