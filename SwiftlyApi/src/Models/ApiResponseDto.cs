/*
 * Generic response wrapper holding status text, a numeric code, a message and a typed Data
 * payload.
 */
namespace SwiftlyApi.Models
{
    public class ApiResponseDto<T>
    {
        public string Status { get; set; }
        public int StatusCode { get; set; }
        public string Message { get; set; }
        public T Data { get; set; }
    }
}
