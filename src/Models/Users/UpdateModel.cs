/*
 * Update input with no required fields, carrying CurrentPassword beside the new Password.
 */
namespace RTLS.Api.Models.Users
{
    public class UpdateModel
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string CurrentPassword { get; set; }
    }
}
