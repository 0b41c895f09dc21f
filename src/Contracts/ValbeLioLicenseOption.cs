/*
 * Base URL and account credentials the client is built from. The client constructor rejects a
 * blank BaseUrl.
 */
namespace ValbeLio.License.Contracts.Options
{
    public class ValbeLioLicenseOption
    {
        public string BaseUrl { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
