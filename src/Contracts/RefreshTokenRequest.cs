/*
 * Immutable user id and refresh token for RefreshTokenAsync. The token is a Guid, so the string
 * form in LoginDataDto must be parsed first.
 */
using System;

namespace ValbeLio.License.Contracts.Request
{
    public class RefreshTokenRequest
    {
        public RefreshTokenRequest(int userId, Guid refreshToken)
        {
            UserId = userId;
            RefreshToken = refreshToken;
        }

        public int UserId { get; }
        public Guid RefreshToken { get; }
    }
}
