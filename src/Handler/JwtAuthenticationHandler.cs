/*
 * Wraps each outgoing request with bearer-token handling. Before sending, it asks the user
 * authentication service to log in if that service has no user id or token. It then attaches the
 * cached token, and on a 401 it refreshes the token and resends the request once.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using ValbeLio.License.Contracts.Abstractions;

namespace ValbeLio.License.Client.Handler
{
    public sealed class JwtAuthenticationHandler : DelegatingHandler
    {
        private readonly IUserAuthenticationService _userAuthenticationService;

        public JwtAuthenticationHandler(IUserAuthenticationService userAuthenticationService)
        {
            // Gives the delegating handler its own network handler, so it can be passed straight
            // to an HttpClient constructor without building a pipeline.
            InnerHandler = new HttpClientHandler();
            _userAuthenticationService = userAuthenticationService;
        }
        

        protected override async Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request,
            CancellationToken ct)
        {
            if (!_userAuthenticationService.IsAuthenticated())
            {
                await _userAuthenticationService.LoginAsync(ct);
            }

            SetAuthorizationHeader(request);
            HttpResponseMessage response = await base.SendAsync(request, ct);

            // There is only one retry: if the resent request also gets a 401, that response goes
            // back to the caller, and a failed refresh throws instead.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                response.Dispose();
                await _userAuthenticationService.RefreshTokenAsync(ct);
                SetAuthorizationHeader(request);
                response = await base.SendAsync(request, ct);
            }

            return response;
        }

        private bool SetAuthorizationHeader(HttpRequestMessage request)
        {
            var isAuthorized = false;
            var token = _userAuthenticationService.GetToken();
            if (!string.IsNullOrWhiteSpace(token))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                isAuthorized = true;
            }

            return isAuthorized;
        }
    }
}
