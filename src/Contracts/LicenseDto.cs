/*
 * Licence id and name; Id is the value UseLicenceRequest.LicenseId takes.
 */
namespace ValbeLio.License.Contracts.Response
{
    public class LicenseDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
