/*
 * Posts a purchase request for one application, identified by its GUID, to the store's purchase
 * endpoint and returns the deserialized reply.
 */
using Swiftly.Api.Contracts.Applications.Models.ApplicationDetails;
using SwiftlyApi.Exceptions;
using SwiftlyApi.Interfaces;
using SwiftlyApi.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Swiftly.Api.Applications.Service
{
    public class PurchaseService
    {
        private readonly IApiClient _apiClient;
        private readonly AppInfo appInfo;
        public PurchaseService(IApiClient apiClient, AppInfo appInfo)
        {
            _apiClient = apiClient;
            this.appInfo = appInfo;
        }

        public async Task<ApiResponseDto<ApplicationDetailedResponse<string>>> PurchaseApplication(string appGuid, string appEndpoint = null, CancellationToken cancellationToken = default)
        {

            try
            {
                // The request body carries only the GUID, under the key "guid".
                var value = new Dictionary<string, object>
                    {
                        { "guid", appGuid }
                    };
                // Only null falls back to appInfo.Endpoint; an empty string yields a path starting
                // with "/store".
                var endpoint = $"{(appEndpoint == null ? appInfo.Endpoint : appEndpoint)}/store/apps/purchase";

                return await _apiClient.PostAsync<ApiResponseDto<ApplicationDetailedResponse<string>>>(endpoint, value, cancellationToken);

            }

            catch (Exception)
            {
                // Rethrows unchanged, so callers get the client's own exception with its stack
                // trace intact.
                throw;
            }



        }


    }
}
