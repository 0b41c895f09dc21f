/*
 * Logs in with the credentials from the options and keeps the returned access token, refresh token
 * and user id in the process-wide default MemoryCache for callers such as the JWT handler. Login
 * and refresh both post JSON through a private HttpClient and throw UserNotFoundException on a
 * failed status or an empty result. Both overwrite the same three cache entries, using expirations
 * taken from the response. Because MemoryCache.Default is shared, every instance in the process
 * reads and writes the same keys.
 */
using System;
using System.Net.Http;
using System.Runtime.Caching;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ValbeLio.License.Contracts;
using ValbeLio.License.Contracts.Abstractions;
using ValbeLio.License.Contracts.Exceptions;
using ValbeLio.License.Contracts.Options;
using Request = ValbeLio.License.Contracts.Request;
using Response = ValbeLio.License.Contracts.Response;

namespace ValbeLio.License.Client
{
    public class UserAuthenticationService : IUserAuthenticationService
    {
        private readonly MemoryCache _memoryCache;
        private readonly IHttpResponseService _httpResponseProcessorService;
        private readonly ValbeLioLicenseOption _option;

        public UserAuthenticationService(ValbeLioLicenseOption option)
        {
            // This works because the _httpClient field initializer runs before the constructor
            // body; that client has no JwtAuthenticationHandler, so login and refresh calls cannot
            // set off another login.
            _httpClient.BaseAddress = new Uri(option.BaseUrl);
            _option = option;
            _memoryCache = MemoryCache.Default;
            _httpResponseProcessorService = new HttpResponseService();
        }

        public async Task<ResultObject<Response.LoginDataDto>> LoginAsync(CancellationToken ct = default)
        {
            var payload = JsonConvert.SerializeObject(new Request.LoginRequest(_option.Username, _option.Password));
            var response = await _httpClient.PostAsync("auth/login",
                new StringContent(payload, Encoding.UTF8, "application/json"),
                ct);
            if (!response.IsSuccessStatusCode)
            {
                throw new UserNotFoundException();
            }

            var result = await _httpResponseProcessorService.ProcessResponse<Response.LoginDataDto>(response, ct);
            var loginData = result.Result;
            if (loginData is null)
            {
                throw new UserNotFoundException();
            }

            // The token expires at its own time, while the user id lives as long as the refresh
            // token; once the token drops out, IsAuthenticated turns false and the handler logs in
            // again rather than refreshing.
            _memoryCache.Set("Token", loginData.Token, new DateTimeOffset(loginData.Expiration));
            _memoryCache.Set("RefreshToken", loginData.RefreshToken, new
                DateTimeOffset(loginData.RefreshTokenExpiryDate));
            _memoryCache.Set("UserId", loginData.UserId, new
                DateTimeOffset(loginData.RefreshTokenExpiryDate));

            return result;
        }

        public string GetToken()
        {
            return GetObjectFromMemoryCache<string>("Token");
        }

        public int GetUserId()
        {
            return GetObjectFromMemoryCache<int>("UserId");
        }

        /// <summary>
        /// A missing or expired entry yields default(T): null for the token, 0 for the user id.
        /// </summary>
        private T GetObjectFromMemoryCache<T>(string key)
        {
            var value = _memoryCache.Get(key);
            if (value is null)
            {
                return default;
            }

            return (T)value;
        }

        public Guid GetRefreshToken()
        {
            // A missing or unparseable value leaves guid as Guid.Empty, which is then sent in the
            // refresh request.
            Guid.TryParse(GetObjectFromMemoryCache<string>("RefreshToken"), out var guid);
            return guid;
        }

        public bool IsAuthenticated()
        {
            int userId = GetUserId();
            string token = GetToken();
            // A user id of 0 counts as not logged in, the same as an absent entry.
            if (userId == default || string.IsNullOrWhiteSpace(token))
            {
                return false;
            }

            return true;
        }

        public async Task<ResultObject<Response.LoginDataDto>> RefreshTokenAsync(CancellationToken ct = default)
        {
            var userId = GetUserId();
            var refreshToken = GetRefreshToken();
            var payload = JsonConvert.SerializeObject(new Request.RefreshTokenRequest(userId, refreshToken));
            var response = await _httpClient.PostAsync("auth/refresh",
                new StringContent(payload, Encoding.UTF8, "application/json"),
                ct);
            if (!response.IsSuccessStatusCode)
            {
                throw new UserNotFoundException();
            }

            // A success status whose body fails to deserialize leaves Result null, so it also ends
            // in UserNotFoundException.
            var result = await _httpResponseProcessorService.ProcessResponse<Response.LoginDataDto>(response, ct);
            var loginData = result.Result;
            if (loginData is null)
            {
                throw new UserNotFoundException();
            }

            _memoryCache.Set("Token", loginData.Token, new DateTimeOffset(loginData.Expiration));
            _memoryCache.Set("RefreshToken", loginData.RefreshToken, new
                DateTimeOffset(loginData.RefreshTokenExpiryDate));
            _memoryCache.Set("UserId", loginData.UserId, new
                DateTimeOffset(loginData.RefreshTokenExpiryDate));

            return result;
        }

        private readonly HttpClient _httpClient = new HttpClient();
    }
}
