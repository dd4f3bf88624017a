/*
 * Contract for the JSON HTTP client: GET with or without query parameters, POST, PUT and DELETE
 * with dictionary data, and multipart POST, each returning the deserialized response while DELETE
 * returns success as a bool. SetAuthentication stores the user token that implementations attach
 * to requests.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace SwiftlyApi.Interfaces
{
    public interface IApiClient
    {
        Task<T> GetAsync<T>(string endpoint, CancellationToken cancellationToken = default);

        Task<T> GetAsync<T>(string endpoint, Dictionary<string, object> parameters, CancellationToken cancellationToken = default);
        
        Task<T> PostAsync<T>(string endpoint, Dictionary<string, object> data, CancellationToken cancellationToken = default);

        Task<T> PutAsync<T>(string endpoint, Dictionary<string, object> data, CancellationToken cancellationToken = default);

        Task<bool> DeleteAsync(string endpoint, Dictionary<string, object> data, CancellationToken cancellationToken = default);

        Task<T> PostMultipartAsync<T>(string endpoint, MultipartFormDataContent content, CancellationToken cancellationToken = default);


        /// <summary>
        /// In HttpApiClient this only stores the token, and reading or clearing it is not part of
        /// this interface.
        /// </summary>
        void SetAuthentication(string userToken);
    }
}
