using System.Net;
using System.Runtime.Caching;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using ValbeLio.License.Client;
using ValbeLio.License.Contracts;
using ValbeLio.License.Contracts.Exceptions;
using ValbeLio.License.Contracts.Options;
using ValbeLio.License.Contracts.Request;
using Xunit;

namespace ValbeLio.License.Client.Tests
{
    // One class, so the tests that share MemoryCache.Default run one after another; each starts
    // its own stand-in server.
    public class ValbeLioLicenseClientTests : IAsyncLifetime
    {
        private WebApplication _server;
        private string _baseUrl;

        /// <summary>
        /// xUnit calls this before each test through IAsyncLifetime. A fresh server also means
        /// fresh in-memory sessions, but the cache is process-wide and has to be cleared here.
        /// </summary>
        public async Task InitializeAsync()
        {
            ClearCache();
            // Port 0 lets Kestrel pick any free port, so tests never clash over a fixed one;
            // raising the log level to Warning keeps request logging out of the test output.
            _server = LicenseServer.Program.Build(
                new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
            await _server.StartAsync();
            // Urls holds the address actually bound, which is known only after StartAsync; Single
            // expects exactly one listening URL.
            _baseUrl = _server.Urls.Single() + "/";
        }

        public async Task DisposeAsync()
        {
            await _server.DisposeAsync();
        }

        private static void ClearCache()
        {
            // These are the keys the client's sign-in is expected to occupy; removing a key that
            // is absent does nothing.
            foreach (var key in new[] { "Token", "RefreshToken", "UserId" })
            {
                MemoryCache.Default.Remove(key);
            }
        }

        /// <summary>
        /// "keeper" and "keeper-pass" must match a user in the server's users.json. Passing another
        /// password gives a rejected sign-in, and useHandler false builds a client without the
        /// signing-in handler.
        /// </summary>
        private ValbeLioLicenseClient Client(string password = "keeper-pass", bool useHandler = true)
        {
            return new ValbeLioLicenseClient(
                new ValbeLioLicenseOption { BaseUrl = _baseUrl, Username = "keeper", Password = password }, useHandler);
        }

        [Fact]
        public async Task HandlerSignsInTheConfiguredUser()
        {
            // The first call makes the handler sign in with the configured account before the
            // request goes out.
            var user = await Client().GetUserAsync();
            Assert.Equal(ResultStatusEnum.Success, user.ResultStatus);
            Assert.Equal("keeper", user.Result.Username);

            // Without this, the second client would find the first one's token in the shared cache
            // and succeed despite the wrong password.
            ClearCache();
            // A rejected configured sign-in comes out as a thrown UserNotFoundException, not as an
            // Error result.
            await Assert.ThrowsAsync<UserNotFoundException>(() => Client("wrong").GetUserAsync());
        }

        [Fact]
        public async Task ListsLicencesAndActiveSessionsOfTheSignedInUser()
        {
            var client = Client();
            var licences = await client.GetLicencesAsync();
            // The expected names and their order are those listed for keeper in users.json.
            Assert.Equal(new[] { "Desktop", "Server" }, licences.Result.Select(l => l.Name));
            var sessions = await client.GetActiveSessionsAsync();
            // The server is fresh and signed in only once, so exactly one session exists.
            Assert.True(Assert.Single(sessions.Result).Expiration > DateTime.UtcNow);
        }

        [Fact]
        public async Task LoginAndRefreshWithoutTheHandler()
        {
            var client = Client(useHandler: false);
            var login = await client.LoginAsync(new LoginRequest("keeper", "keeper-pass"));
            Assert.Equal(ResultStatusEnum.Success, login.ResultStatus);
            // The login gives the refresh token as a string, but RefreshTokenRequest needs a Guid.
            var oldToken = Guid.Parse(login.Result.RefreshToken);
            var refresh = await client.RefreshTokenAsync(new RefreshTokenRequest(login.Result.UserId, oldToken));
            Assert.Equal(ResultStatusEnum.Success, refresh.ResultStatus);
            // Each refresh issues a new access token.
            Assert.NotEqual(login.Result.Token, refresh.Result.Token);

            var wrong = await client.LoginAsync(new LoginRequest("keeper", "wrong"));
            AssertError(wrong, HttpStatusCode.Unauthorized, "Wrong username or password.");
            // The first refresh replaced the old refresh token, so reusing it is rejected.
            var stale = await client.RefreshTokenAsync(new RefreshTokenRequest(login.Result.UserId, oldToken));
            AssertError(stale, HttpStatusCode.Unauthorized, "Refresh token not valid.");
        }

        [Fact]
        public async Task LicencesAreRefused()
        {
            var client = Client();
            // The client is signed in, so these calls get past the 401 check and get 403;
            // ErrorMessage carries the server's plain-text body.
            AssertError(await client.UseLicenceAsync(new UseLicenceRequest { LicenseId = 10 }),
                HttpStatusCode.Forbidden, "The licence is refused.");
            AssertError(await client.RefreshSessionAsync(new RefreshLicenceDto { Token = "t" }),
                HttpStatusCode.Forbidden, "The licence is refused.");
            AssertError(await client.FreeLicenceAsync(new FreeLicence { Token = "t" }),
                HttpStatusCode.Forbidden, "The licence is refused.");
        }

        [Fact]
        public async Task HandlerRefreshesOnceAfterA401()
        {
            var client = Client();
            await client.GetUserAsync();
            // This overwrites the cached token with one the server never issued. It stays valid in
            // the cache for five minutes, so the next call is sent with it and gets 401.
            MemoryCache.Default.Set("Token", "no longer accepted", DateTimeOffset.UtcNow.AddMinutes(5));

            var user = await client.GetUserAsync();
            Assert.Equal(ResultStatusEnum.Success, user.ResultStatus);
            // The handler refreshed once, retried, and stored the new token in the cache.
            Assert.NotEqual("no longer accepted", MemoryCache.Default.Get("Token"));
        }

        [Fact]
        public async Task WithoutTheHandlerCallsAreUnauthorized()
        {
            // With no handler the request carries no bearer token, and the 401 comes back as an
            // Error result rather than an exception.
            var user = await Client(useHandler: false).GetUserAsync();
            Assert.Equal(ResultStatusEnum.Error, user.ResultStatus);
            Assert.Equal(HttpStatusCode.Unauthorized, user.HttpStatusCode);
        }

        [Fact]
        public void ConstructorRefusesAnEmptyBaseUrl()
        {
            // A whitespace-only BaseUrl counts as empty, and the client reports it as
            // ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => new ValbeLioLicenseClient(new ValbeLioLicenseOption { BaseUrl = " " }));
        }

        [Fact]
        public async Task ProcessResponseHandlesNoContentAndABodyThatIsNotJson()
        {
            var service = new HttpResponseService();
            // A 204 with an empty body is a success whose Result is default(int), which is 0.
            var noContent = await service.ProcessResponse<int>(
                new HttpResponseMessage(HttpStatusCode.NoContent) { Content = new StringContent("") });
            Assert.Equal(ResultStatusEnum.Success, noContent.ResultStatus);
            Assert.Equal(0, noContent.Result);

            var notJson = await service.ProcessResponse<int>(
                new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("not json") });
            Assert.Equal(ResultStatusEnum.Error, notJson.ResultStatus);
            // The message is taken from Newtonsoft itself, so the test shows that ErrorMessage is
            // the parser's message without fixing its wording.
            var parserError = Record.Exception(() => JsonConvert.DeserializeObject<int>("not json"));
            Assert.Equal(parserError.Message, notJson.ErrorMessage);
        }

        /// <summary>
        /// Checks all three fields a failed ResultObject exposes.
        /// </summary>
        private static void AssertError<T>(ResultObject<T> result, HttpStatusCode status, string message)
        {
            Assert.Equal(ResultStatusEnum.Error, result.ResultStatus);
            Assert.Equal(status, result.HttpStatusCode);
            Assert.Equal(message, result.ErrorMessage);
        }
    }
}
