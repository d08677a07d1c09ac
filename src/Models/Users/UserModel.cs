/*
 * Minimal user view with an int Id, the two names and the username, but no role.
 */
namespace RTLS.Api.Models.Users
{
    public class UserModel
    {
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Username { get; set; }
        
    }
}
