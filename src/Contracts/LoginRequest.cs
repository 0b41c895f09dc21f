/*
 * Immutable username and password, set only through the constructor, for LoginAsync.
 */
namespace ValbeLio.License.Contracts.Request
{
    public class LoginRequest
    {
        public LoginRequest(string username, string password)
        {
            Username = username;
            Password = password;
        }

        public string Username { get; }
        public string Password { get; }
    }
}
