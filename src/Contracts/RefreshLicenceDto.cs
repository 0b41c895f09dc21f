/*
 * Request carrying the licence token passed to RefreshSessionAsync.
 */
namespace ValbeLio.License.Contracts.Request
{
    public class RefreshLicenceDto
    {
        public string Token { get; set; }
    }
}
