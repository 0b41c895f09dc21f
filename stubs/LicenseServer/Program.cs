// A stand-in for the licence server, for trying and testing ValbeLio.License.Client here: it signs
// in the users of users.json for real, keeps their sessions in memory and refuses every licence.
using System.Collections.Concurrent;
using System.Text.Json;
using ValbeLio.License.Contracts.Request;
using ValbeLio.License.Contracts.Response;

namespace LicenseServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        public static WebApplication Build(string[] args)
        {
            var app = WebApplication.CreateBuilder(args).Build();
            var users = JsonSerializer.Deserialize<List<User>>(
                File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "users.json")), JsonSerializerOptions.Web);
            var sessions = new ConcurrentDictionary<int, Session>();
            var lastSessionId = 0;

            LoginDataDto Issue(Session session)
            {
                session.Token = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
                session.Expiration = DateTime.UtcNow.AddMinutes(15);
                session.RefreshToken = Guid.NewGuid();
                session.RefreshTokenExpiryDate = DateTime.UtcNow.AddDays(1);
                return new LoginDataDto
                {
                    UserId = session.UserId, Token = session.Token, Expiration = session.Expiration,
                    RefreshToken = session.RefreshToken.ToString(), RefreshTokenExpiryDate = session.RefreshTokenExpiryDate
                };
            }

            // The user whose live access token the request carries as its bearer token, or null.
            User SignedIn(HttpRequest request)
            {
                var header = request.Headers.Authorization.ToString();
                var session = sessions.Values.FirstOrDefault(s => header == "Bearer " + s.Token && s.Expiration > DateTime.UtcNow);
                return session is null ? null : users.First(u => u.Id == session.UserId);
            }

            var notSignedIn = Results.Text("Not signed in.", statusCode: 401);
            var refused = Results.Text("The licence is refused.", statusCode: 403);

            app.MapPost("auth/login", (LoginRequest request) =>
            {
                var user = users.FirstOrDefault(u => u.Username == request.Username && u.Password == request.Password);
                if (user is null)
                {
                    return Results.Text("Wrong username or password.", statusCode: 401);
                }

                var session = new Session { Id = Interlocked.Increment(ref lastSessionId), UserId = user.Id };
                sessions[session.Id] = session;
                return Results.Ok(Issue(session));
            });
            app.MapPost("auth/refresh", (RefreshTokenRequest request) =>
            {
                var session = sessions.Values.FirstOrDefault(s => s.UserId == request.UserId
                    && s.RefreshToken == request.RefreshToken && s.RefreshTokenExpiryDate > DateTime.UtcNow);
                return session is null ? Results.Text("Refresh token not valid.", statusCode: 401) : Results.Ok(Issue(session));
            });
            app.MapGet("user", (HttpRequest request) =>
                SignedIn(request) is { } user ? Results.Ok(new UserDto { Id = user.Id, Username = user.Username }) : notSignedIn);
            app.MapGet("licenses", (HttpRequest request) =>
                SignedIn(request) is { } user ? Results.Ok(user.Licenses) : notSignedIn);
            app.MapGet("user/sessions/active", (HttpRequest request) =>
                SignedIn(request) is { } user
                    ? Results.Ok(sessions.Values.Where(s => s.UserId == user.Id && s.RefreshTokenExpiryDate > DateTime.UtcNow)
                        .Select(s => new ActiveSessionDto { Id = s.Id, Expiration = s.RefreshTokenExpiryDate }))
                    : notSignedIn);
            foreach (var route in new[] { "licenses/use", "licenses/refresh", "licenses/free" })
            {
                app.MapPost(route, (HttpRequest request) => SignedIn(request) is null ? notSignedIn : refused);
            }

            return app;
        }

        private sealed record User(int Id, string Username, string Password, List<LicenseDto> Licenses);

        private sealed class Session
        {
            public int Id { get; init; }
            public int UserId { get; init; }
            public string Token { get; set; }
            public DateTime Expiration { get; set; }
            public Guid RefreshToken { get; set; }
            public DateTime RefreshTokenExpiryDate { get; set; }
        }
    }
}
