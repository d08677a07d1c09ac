/*
 * User data sent back to a client, with role and a Token string beside the identity fields.
 */
namespace RTLS.Api.Models.Users
{
    public class ReturnModel
    {
        public long Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Username { get; set; }
        public string Role { get; set; }
        public string Token { get; set; }
    }
}
