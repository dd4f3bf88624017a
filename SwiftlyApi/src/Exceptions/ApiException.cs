/*
 * Thrown by the HTTP client for failed calls. StatusCode and ResponseContent are set only by the
 * three-argument constructor, so the wrapping constructors leave them at 0 and null.
 */
using System;

namespace SwiftlyApi.Exceptions
{
    public class ApiException : Exception
    {
        public int StatusCode { get; }
        public string ResponseContent { get; }
        public ApiException(string message) : base(message) { }
        public ApiException(string message, Exception innerException) : base(message, innerException) { }
        public ApiException(string message, int statusCode, string responseContent)  : base(message) { 
            StatusCode = statusCode;
            ResponseContent = responseContent;

        }
    }
}
