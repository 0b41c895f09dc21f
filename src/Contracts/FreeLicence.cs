/*
 * Request carrying the licence token that FreeLicenceAsync sends.
 */
namespace ValbeLio.License.Contracts.Request
{
    public class FreeLicence
    {
        public string Token { get; set; }
    }
}
