/*
 * Exposes the license service's endpoints as typed async calls over one HttpClient whose base
 * address comes from the options. Each method serializes its request DTO to JSON if it has one and
 * sends a GET or POST to a relative path. It hands the response to HttpResponseService, so callers
 * get a ResultObject with status, Result or ErrorMessage instead of exceptions for HTTP errors.
 * With useHandler, every request goes through JwtAuthenticationHandler, which logs in and attaches
 * the bearer token by itself.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ValbeLio.License.Client.Handler;
using ValbeLio.License.Contracts;
using ValbeLio.License.Contracts.Abstractions;
using ValbeLio.License.Contracts.Options;
using Request = ValbeLio.License.Contracts.Request;
using Response = ValbeLio.License.Contracts.Response;

namespace ValbeLio.License.Client
{
    public sealed class ValbeLioLicenseClient : IValbeLioLicenseClient
    {
        private readonly HttpClient _httpClient;
        private readonly IHttpResponseService _httpResponseService;

        public ValbeLioLicenseClient(ValbeLioLicenseOption option, bool useHandler = true)
        {
            // A null option or blank BaseUrl fails early because the Uri below and the login
            // service both need the base URL.
            if (option == null || string.IsNullOrWhiteSpace(option.BaseUrl))
            {
                throw new ArgumentNullException(nameof(option), "Base Url is null or empty!");
            }

            if (useHandler)
            {
                // The handler builds its own UserAuthenticationService, so its tokens come from
                // logging in with the option's credentials, not from this class's LoginAsync; the
                // cache it fills is still the process-wide default.
                JwtAuthenticationHandler handler = new JwtAuthenticationHandler(new UserAuthenticationService(option));
                _httpClient = new HttpClient(handler);
            }
            else
            {
                // Without the handler this class adds no Authorization header; callers can set one
                // on the client returned by GetHttpClient.
                _httpClient = new HttpClient();
            }

            _httpClient.BaseAddress = new Uri(option.BaseUrl);
            
            _httpResponseService = new HttpResponseService();
        }
        
        /// <summary>
        /// Returns the server's login result as a ResultObject without caching anything; with the
        /// handler on, the handler may first log in with the option's credentials before this
        /// request is sent.
        /// </summary>
        public async Task<ResultObject<Response.LoginDataDto>> LoginAsync(
            Request.LoginRequest requestDto, CancellationToken ct = default)
        {
            var payload = JsonConvert.SerializeObject(requestDto);
            HttpResponseMessage response = await _httpClient.PostAsync(
                "auth/login",
                new StringContent(payload, Encoding.UTF8, "application/json"),
                ct);
            return await _httpResponseService.ProcessResponse<Response.LoginDataDto>(response, ct);
        }

        /// <summary>
        /// Hands out the shared client itself, so header or setting changes made by the caller
        /// affect every later call of this class.
        /// </summary>
        public HttpClient GetHttpClient()
        {
            return _httpClient;
        }

        public async Task<ResultObject<Response.LoginDataDto>> RefreshTokenAsync(Request.RefreshTokenRequest requestDto, CancellationToken ct = default)
        {
            var payload = JsonConvert.SerializeObject(requestDto);
            var response = await _httpClient.PostAsync("auth/refresh",
                new StringContent(payload, Encoding.UTF8, "application/json"),
                ct);
            return await _httpResponseService.ProcessResponse<Response.LoginDataDto>(response, ct);
        }

        public async Task<ResultObject<Response.UserDto>> GetUserAsync(CancellationToken ct = default)
        {
            var response = await _httpClient.GetAsync("user", ct);
            return await _httpResponseService.ProcessResponse<Response.UserDto>(response, ct);
        }

        public async Task<ResultObject<List<Response.LicenseDto>>> GetLicencesAsync(CancellationToken ct = default)
        {
            var response = await _httpClient.GetAsync("licenses", ct);
            return await _httpResponseService.ProcessResponse<List<Response.LicenseDto>>(response, ct);
        }

        public async Task<ResultObject<List<Response.ActiveSessionDto>>> GetActiveSessionsAsync(CancellationToken ct = default)
        {
            var response = await _httpClient.GetAsync("user/sessions/active", ct);
            return await _httpResponseService.ProcessResponse<List<Response.ActiveSessionDto>>(response, ct);
        }

        public async Task<ResultObject<Response.LicenceTokenDto>> UseLicenceAsync(Request.UseLicenceRequest request, CancellationToken ct = default)
        {
            var payload = JsonConvert.SerializeObject(request);
            var response = await _httpClient.PostAsync("licenses/use",
                new StringContent(payload, Encoding.UTF8, "application/json"),
                ct);
            return await _httpResponseService.ProcessResponse<Response.LicenceTokenDto>(response, ct);
        }

        public async Task<ResultObject<Response.LicenceTokenDto>> RefreshSessionAsync(Request.RefreshLicenceDto request, CancellationToken ct = default)
        {
            var payload = JsonConvert.SerializeObject(request);
            var response = await _httpClient.PostAsync("licenses/refresh",
                new StringContent(payload, Encoding.UTF8, "application/json"),
                ct);
            return await _httpResponseService.ProcessResponse<Response.LicenceTokenDto>(response, ct);
        }

        /// <summary>
        /// The response body is deserialized as a bare JSON integer; a 204 reply gives Result 0
        /// with Success.
        /// </summary>
        public async Task<ResultObject<int>> FreeLicenceAsync(Request.FreeLicence request, CancellationToken ct = default)
        {
            var payload = JsonConvert.SerializeObject(request);
            var response = await _httpClient.PostAsync("licenses/free",
                new StringContent(payload, Encoding.UTF8, "application/json"),
                ct);
            return await _httpResponseService.ProcessResponse<int>(response, ct);
        }
    }
}
