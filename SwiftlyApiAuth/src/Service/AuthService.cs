/*
 * Sends login and token-refresh requests through one shared API client, and when a response
 * carries data it installs the returned token on that client, so later calls through the same
 * client use it. Both methods post a small key-value body and return the server's response wrapper
 * as received. Any exception from the post reaches the caller.
 */
using SwiftlyApi.Interfaces;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Swiftly.Api.Auth.Models;
using System;
using SwiftlyApi.Models;

namespace Swiftly.Api.Auth.Service
{
    public class AuthService
    {
        private readonly IApiClient _apiClient;
        private readonly AppInfo appInfo;

        public AuthService(IApiClient apiClient, AppInfo appInfo)
        {
            _apiClient = apiClient;
            this.appInfo = appInfo;
        }

        public async Task<ApiResponseDto<UserAuthDto>> LoginAsync(string email, string password, string appEndpoint = null, CancellationToken cancellationToken = default)
        {
            try
            {
                var loginData = new Dictionary<string, object>
                {
                    { "email", email },
                    { "password", password }
                };

                // The login URL is the override when one is given, else the configured endpoint,
                // with "/login" added to either.
                var response = await _apiClient.PostAsync<ApiResponseDto<UserAuthDto>>(appEndpoint==null? appInfo.Endpoint + "/login" : appEndpoint + "/login", loginData, cancellationToken);
                // Runs only after the post returns with a token, so a failed call (an error body
                // with no data) sets no new token and hands the server's message back.
                if (response.Data != null) _apiClient.SetAuthentication(response.Data.Token);
                return response;
            }
            catch (Exception)
            {
                // Rethrows with the original stack.
                throw;
            }
        }

        public async Task<ApiResponseDto<UserAuthDto>> RefreshTokenAsync(string refreshToken, CancellationToken cancellationToken = default)
        {
            try
            {
                var refreshData = new Dictionary<string, object>
                {
                    { "refreshToken", refreshToken }
                };

                // Unlike login, this uses a fixed path with no endpoint prefix or override.
                var response = await _apiClient.PostAsync<ApiResponseDto<UserAuthDto>>("/auth/refresh", refreshData, cancellationToken);
                // As with login, only a response with data replaces the client's current token.
                if (response.Data != null) _apiClient.SetAuthentication(response.Data.Token);
                return response;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
