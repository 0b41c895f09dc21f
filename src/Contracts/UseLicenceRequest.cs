/*
 * Names by id the licence that UseLicenceAsync asks to use.
 */
namespace ValbeLio.License.Contracts.Request
{
    public class UseLicenceRequest
    {
        public int LicenseId { get; set; }
    }
}
