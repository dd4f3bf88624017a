/*
 * Wraps three GET calls to the application API behind IApiClient: the full application list, one
 * application's details by guid, and the library list. Each method builds its URL from the
 * caller's endpoint or the shared AppInfo fallback, passes a query dictionary and the caller's
 * cancellation token, and returns the ApiResponseDto from GetAsync as is. Beyond the injected
 * client and AppInfo the service keeps no state, so the calls can be made in any order.
 */
using Swiftly.Api.Contracts.Applications.Models.ApplicationDetails;
using SwiftlyApi.Exceptions;
using SwiftlyApi.Interfaces;
using SwiftlyApi.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using static System.Net.WebRequestMethods;

namespace Swiftly.Api.Applications.Service
{
    /// <summary>
    /// Every method uses appEndpoint as the base URL, or appInfo.Endpoint when it is null.
    /// </summary>
    public class ApplicationService
    {
        private readonly IApiClient _apiClient;
        /// <summary>
        /// Read on each call, and only when the caller passes a null appEndpoint.
        /// </summary>
        private readonly AppInfo appInfo;
        public ApplicationService(IApiClient apiClient, AppInfo appInfo)
        {
            _apiClient = apiClient;
            this.appInfo = appInfo;
        }
        /// <summary>
        /// The query dictionary is empty, so this method adds no query parameters of its own.
        /// </summary>
        public async Task<ApiResponseDto<ObservableCollection<ApplicationDetailedResponse<string>>>> GetApplications(string appEndpoint = null, CancellationToken cancellationToken = default)
        {

            try
            {
                return await _apiClient.GetAsync<ApiResponseDto<ObservableCollection<ApplicationDetailedResponse<string>>>>($"{(appEndpoint == null ? appInfo.Endpoint : appEndpoint)}/applications", new Dictionary<string, object>
                {

                }, cancellationToken);

            }

            catch (Exception)
            {
                // Rethrows with the original stack trace, so callers get the IApiClient exception
                // types unchanged.
                throw;
            }



        }
        public async Task<ApiResponseDto<ApplicationDetailedResponse<string>>> GetApplicationDetailed(string guidApp, string appEndpoint = null, CancellationToken cancellationToken = default)
        {

            try
            {
                // guidApp goes into the query beside user_token; GetAsync URL-encodes both.
                return await _apiClient.GetAsync<ApiResponseDto<ApplicationDetailedResponse<string>>>($"{(appEndpoint == null ? appInfo.Endpoint : appEndpoint)}/applicationDetailed", new Dictionary<string, object>
                {
                    { "guid", guidApp }
                }, cancellationToken);

            }
            
            catch (Exception)
            {
                // Same bare rethrow as in GetApplications: failures, cancellation included, reach
                // the caller exactly as IApiClient threw them.
                throw;
            }



        }
        public async Task<ApiResponseDto<ObservableCollection<ApplicationDetailedResponse<string>>>> GetApplicationsInLibrary(string appEndpoint = null,  CancellationToken cancellationToken = default)
        {

            try
            {
              // Only null falls back. An empty string is used as is, which makes the path
              // "/library/applications".
              var endpoint = (appEndpoint == null ? appInfo.Endpoint : appEndpoint);
              
              // The same endpoint rule as the other two methods, with the library segment placed
              // before /applications.
              return await _apiClient.GetAsync<ApiResponseDto<ObservableCollection<ApplicationDetailedResponse<string>>>>($"{endpoint}/library/applications", new Dictionary<string, object>
                {

                }, cancellationToken);

            }
            
            catch (Exception)
            {
                throw;
            }
          
          

        }
    }
}
