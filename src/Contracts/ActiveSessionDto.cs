/*
 * Carries one active session's id and expiry, as returned by GetActiveSessionsAsync.
 */
using System;

namespace ValbeLio.License.Contracts.Response
{
    public class ActiveSessionDto
    {
        public int Id { get; set; }
        public DateTime Expiration { get; set; }
    }
}
