/*
 * The signed-in user's id and username, returned by GetUserAsync.
 */
namespace ValbeLio.License.Contracts.Response
{
    public class UserDto
    {
        public int Id { get; set; }
        public string Username { get; set; }
    }
}
