/*
 * Registration input with required first and last names, username and password; Role carries no
 * validation attribute and may be left out.
 */
using System.ComponentModel.DataAnnotations;

namespace RTLS.Api.Models.Users
{
    public class RegisterModel
    {
        [Required]
        public string FirstName { get; set; }
        [Required]
        public string LastName { get; set; }
        [Required]
        public string Username { get; set; }
        [Required]
        public string Password { get; set; }
        public string Role { get; set; }
    }
}
