/*
 * Licence token with its expiry, returned by UseLicenceAsync and RefreshSessionAsync.
 */
using System;

namespace ValbeLio.License.Contracts.Response
{
    public class LicenceTokenDto
    {
        public string Token { get; set; }
        public DateTime Expiration { get; set; }
    }
}
