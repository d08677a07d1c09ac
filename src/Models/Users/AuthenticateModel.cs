/*
 * Login input in which Username and Password are both required by model validation.
 */
using System.ComponentModel.DataAnnotations;

namespace RTLS.Api.Models.Users
{
    public class AuthenticateModel
    {
        [Required]
        public string Username { get; set; }

        [Required]
        public string Password { get; set; }
    }
}
