/*
 * Sign-in result holding an access token and its expiry, plus a refresh token and its expiry. The
 * refresh token is a string here and must be parsed as a Guid for RefreshTokenRequest.
 */
using System;

namespace ValbeLio.License.Contracts.Response
{
    public class LoginDataDto
    {
        public int UserId { get; set; }
        public string Token { get; set; }
        public DateTime Expiration { get; set; }
        public string RefreshToken { get; set; }
        public DateTime RefreshTokenExpiryDate { get; set; }
    }
}
