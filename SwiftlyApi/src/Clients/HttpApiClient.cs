/*
 * Wraps an injected HttpClient for JSON REST calls relative to its BaseAddress. The constructor
 * puts the app token on the client as a Bearer default header, and every verb method serializes
 * and deserializes with one shared camelCase settings object. A separate user token, stored by
 * SetAuthentication, goes into requests through InitDefaultParameters: into the query for GET with
 * parameters, into the JSON body for POST, PUT and DELETE, and as a form field for multipart. Most
 * methods wrap any failure in ApiException with the original as the inner exception, but
 * DebugPostRequestAsync lets exceptions through.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using PusherClient;
using SwiftlyApi.Exceptions;
using SwiftlyApi.Interfaces;
using SwiftlyApi.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SwiftlyApi.Clients
{
    public class HttpApiClient : IApiClient
    {
        /// <summary>
        /// The Bearer header is set on this instance's DefaultRequestHeaders, so it goes out with
        /// every request sent through this HttpClient.
        /// </summary>
        public readonly HttpClient _httpClient;
        private readonly ILogger<HttpApiClient> _logger;
        private readonly JsonSerializerSettings _jsonSettings;

        private readonly AppInfo _appInfo;


        /// <summary>
        /// Null until SetAuthentication is called, and RemoveAuthentication sets it to "". A GET
        /// with parameters then sends "user_token=" with an empty value, because interpolating null
        /// gives "".
        /// </summary>
        private string _userToken;

        public HttpApiClient(HttpClient httpClient, AppInfo appInfo,  ILogger<HttpApiClient> logger = null)
        {
            _httpClient = httpClient;
            _logger = logger;

            _appInfo = appInfo;


            
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _appInfo.AppToken);
            

            // CamelCasePropertyNamesContractResolver also camel-cases dictionary keys, so a data
            // key "UserId" is sent as "userId". "user_token" is unchanged, because only the first
            // letter is lowered.
            _jsonSettings = new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                NullValueHandling = NullValueHandling.Ignore,
                Formatting = Formatting.None
            };
        }

        /// <summary>
        /// Adds no user_token, and the endpoint is used as given, relative to BaseAddress.
        /// </summary>
        public async Task<T> GetAsync<T>(string endpoint, CancellationToken cancellationToken = default)
        {
            try
            {
                _logger?.LogDebug("GET request to: {Endpoint}", endpoint);
                Console.WriteLine(_httpClient.BaseAddress + endpoint);
                var response = await _httpClient.GetAsync(endpoint, cancellationToken);
                response.EnsureSuccessStatusCode();


                var content = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<T>(content, _jsonSettings);
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error in GET request to {Endpoint}", endpoint);
                // Every exception lands here, including a non-success status and a cancelled
                // request, and surfaces as ApiException. This message leaves out ex.Message.
                throw new ApiException($"GET request failed: {endpoint}", ex);
            }
        }

        public async Task<T> GetAsync<T>(string endpoint, Dictionary<string, object> parameters, CancellationToken cancellationToken = default)
        {
            try
            {
                _logger?.LogDebug("GET request to: {Endpoint}", endpoint);

                // Adds user_token to the caller's dictionary itself. A null dictionary throws, and
                // that error is wrapped as ApiException.
                parameters = InitDefaultParameters(parameters);

                // Builds the query from each pair's ToString(), URL-encoded, e.g. page=2 with the
                // token gives "items?page=2&user_token=<token>".
                var query = string.Join("&", parameters.Select(p => $"{Uri.EscapeDataString(p.Key)}={Uri.EscapeDataString($"{p.Value}")}").ToArray());
               
                // Expects an endpoint without its own query string, because the parameters follow
                // a single "?". The query is never empty, since user_token is always present.
                var url = endpoint+"?"+ query;

                // Only the parameter names are printed, so the user token stays out of the console.
                Console.WriteLine("get url: "+endpoint+"?"+string.Join("&", parameters.Keys));

                Console.WriteLine("full url: "+_httpClient.BaseAddress + endpoint);
                

                Console.WriteLine("auth: "+_httpClient.DefaultRequestHeaders.Authorization?.Scheme);
                

                var response = await _httpClient.GetAsync(url, cancellationToken);
                response.EnsureSuccessStatusCode();


                var content = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<T>(content, _jsonSettings);
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error in GET request to {Endpoint}", endpoint);
                // Unlike the parameterless overload, the message carries the inner exception's
                // text.
                throw new ApiException($"GET request failed: {endpoint} {ex.Message}", ex);
            }
        }

        //------------------------------------------

        public async Task<T> PostAsync<T>(string endpoint, Dictionary<string, object> data, CancellationToken cancellationToken = default)
        {
            // Declared outside the try so the catch can put the raw body into the ApiException
            // message, for example when the body is not valid JSON for T.
            string responseContent = "";
            try
            {
                _logger?.LogDebug("POST request to: {Endpoint}", endpoint);

                data = InitDefaultParameters(data);

                // user_token travels as a JSON property of the body.
                var json = JsonConvert.SerializeObject(data, _jsonSettings);
                
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                Console.WriteLine(_httpClient.BaseAddress + endpoint);


                 
                var response = await _httpClient.PostAsync(endpoint, content, cancellationToken);

                // A non-success status does not throw here. The error body is still read and
                // deserialized as T, so callers get the server's error payload as a normal result.
                if (!response.IsSuccessStatusCode)
                {
                    Console.WriteLine(response);
                }

                responseContent = await response.Content.ReadAsStringAsync();
                 

                return JsonConvert.DeserializeObject<T>(responseContent, _jsonSettings);

            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error in POST request to {Endpoint}", endpoint);
                Console.WriteLine("Error in POST request to "+endpoint +" ex: " + ex.Message);
                throw new ApiException($"POST request failed: {endpoint} {responseContent}", ex);
            }
        }


        /// <summary>
        /// A diagnostic POST outside IApiClient. It adds user_token, prints the request and
        /// response to the console, and returns the raw body without deserializing it or catching
        /// exceptions.
        /// </summary>
        public async Task<string> DebugPostRequestAsync(string endpoint, Dictionary<string, object> data, CancellationToken cancellationToken = default)
        {
            data = InitDefaultParameters(data);

            var json = JsonConvert.SerializeObject(data, _jsonSettings);

            var content = new StringContent(json, Encoding.UTF8, "application/json");
            // LOGGING
            Console.WriteLine("=== REQUEST DEBUG ===");
            Console.WriteLine($"URL: {_httpClient.BaseAddress}{endpoint}");
            Console.WriteLine($"Method: POST");
            Console.WriteLine($"JSON: {json}");
            Console.WriteLine($"BaseAddress: {_httpClient.BaseAddress}");
            
            Console.WriteLine("Request Headers:");
            foreach (var header in _httpClient.DefaultRequestHeaders)
            {
                // Only the Authorization header value is masked.
                var headerValue = header.Key == "Authorization" ? "***" : string.Join(", ", header.Value);
                Console.WriteLine($"  {header.Key}: {headerValue}");
            }
            
            Console.WriteLine("Content Headers:");
            foreach (var header in content.Headers)
            {
                Console.WriteLine($"  {header.Key}: {string.Join(", ", header.Value)}");
            }
            
            var response = await _httpClient.PostAsync(endpoint, content, cancellationToken);
            
            // RESPONSE LOGGING
            Console.WriteLine("=== RESPONSE DEBUG ===");
            Console.WriteLine($"Status Code: {(int)response.StatusCode} {response.StatusCode}");
            
            Console.WriteLine("Response Headers:");
            foreach (var header in response.Headers)
            {
                Console.WriteLine($"  {header.Key}: {string.Join(", ", header.Value)}");
            }
            
            // Content headers such as Content-Type are printed under the same heading as the
            // response headers.
            foreach (var header in response.Content.Headers)
            {
                Console.WriteLine($"  {header.Key}: {string.Join(", ", header.Value)}");
            }
            
            
            var responseContent = await response.Content.ReadAsStringAsync();
            
            Console.WriteLine("Response Content (first 500 chars):");
            // Long bodies are cut, so a 1200-character body prints its first 500 characters
            // followed by "...".
            Console.WriteLine(responseContent.Length > 500 
                ? responseContent.Substring(0, 500) + "..." 
                : responseContent);

            return responseContent;
        }
        
        

        /// <summary>
        /// Unlike PostAsync, a non-success status throws here, and the caller only sees
        /// ApiException.
        /// </summary>
        public async Task<T> PutAsync<T>(string endpoint, Dictionary<string, object> data, CancellationToken cancellationToken = default)
        {
            try
            {
                _logger?.LogDebug("PUT request to: {Endpoint}", endpoint);

                data = InitDefaultParameters(data);

                var json = JsonConvert.SerializeObject(data, _jsonSettings);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                Console.WriteLine(content);

                var response = await _httpClient.PutAsync(endpoint, content, cancellationToken);

                Console.WriteLine(response);

                response.EnsureSuccessStatusCode();
            

                var responseContent = await response.Content.ReadAsStringAsync();
                
                return JsonConvert.DeserializeObject<T>(responseContent, _jsonSettings);
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error in PUT request to {Endpoint}", endpoint);
                throw new ApiException($"PUT request failed: {endpoint}", ex);
            }
        }

        public async Task<bool> DeleteAsync(string endpoint, Dictionary<string, object> data, CancellationToken cancellationToken = default)
        {
            try
            {
                _logger?.LogDebug("DELETE request to: {Endpoint}", endpoint);

                // Adds user_token to the caller's dictionary, and a null dictionary throws. The data
                // goes as a JSON body, as with PUT.
                data = InitDefaultParameters(data);

                var json = JsonConvert.SerializeObject(data, _jsonSettings);
                // A DELETE carries a body only through HttpRequestMessage and SendAsync, because
                // HttpClient.DeleteAsync takes no content.
                var request = new HttpRequestMessage(HttpMethod.Delete, endpoint)
                {
                    Content = new StringContent(json, Encoding.UTF8, "application/json")
                };
                var response = await _httpClient.SendAsync(request, cancellationToken);
                
                // An HTTP error status gives false, and only transport or serialization failures
                // throw.
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Error in DELETE request to {Endpoint}", endpoint);
                throw new ApiException($"DELETE request failed: {endpoint}", ex);
            }
        }

        //------------------------------------------
        // Método para endpoints con múltiples parámetros
        public async Task<T> PostMultipartAsync<T>(string endpoint, MultipartFormDataContent content, CancellationToken cancellationToken = default)
        {
            try
            {
                _logger?.LogDebug("POST MULTIPART to: {Endpoint}", endpoint);

                // Agregar parámetros adicionales si es necesario
                content.Add(new StringContent(_userToken), "user_token");

                // By now the caller's content has an extra user_token field, so reusing the same
                // content object for a second call adds a second one. If no token was set,
                // StringContent throws on null before this point, and that surfaces as
                // ApiException.
                var response = await _httpClient.PostAsync(endpoint, content, cancellationToken);
                response.EnsureSuccessStatusCode();

                var responseContent = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<T>(responseContent, _jsonSettings);
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "Multipart POST failed: {Endpoint}", endpoint);
                throw new ApiException($"Multipart POST failed: {endpoint}", ex);
            }
        }
         
        /// <summary>
        /// Holds one default today, user_token. A value the caller already supplied wins, so data
        /// with user_token "abc" keeps "abc". It returns the same dictionary it was given.
        /// </summary>
        private Dictionary<string, object> InitDefaultParameters( Dictionary<string, object> parameters )
        {

            Dictionary<string, string> defaultParams = new Dictionary<string, string>();

            defaultParams.Add("user_token",_userToken);


            foreach(var pair in defaultParams)
            {
                if (!parameters.ContainsKey(pair.Key))
                {
                    parameters.Add(pair.Key, pair.Value);
                }
            }

            return parameters;
        }


        /// <summary>
        /// Changes only the user token. The Bearer app-token header set in the constructor stays as
        /// it is.
        /// </summary>
        public void SetAuthentication(string userToken)
        {
            _userToken = userToken;
        }

        public string GetUserToken()
        {
            return _userToken;
        }

        /// <summary>
        /// Clears both credentials. Later requests go without any Authorization header and send an
        /// empty user_token until SetAuthentication is called again.
        /// </summary>
        internal void RemoveAuthentication()
        {
            _httpClient.DefaultRequestHeaders.Authorization = null;
            _userToken = "";
        }
    }
}
