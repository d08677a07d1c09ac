/*
 * Stores an account with required names, username and role, an optional email, a token, a
 * widget-list string, a removal flag, and password hash and salt as byte arrays.
 */
using System.ComponentModel.DataAnnotations;

namespace RTLS.Api.Entities
{
    public class User : BaseEntity
    {
        [Required]
        public string FirstName { get; set; }
        [Required]
        public string LastName { get; set; }
        [Required]
        public string Username { get; set; }
        public string Email { get; set; }
        [Required]
        public string Role { get; set; }
        public string Token { get; set; }
        public string dashboardWidgetList { get; set; }
        public bool Removed { get; set; }
        public byte[] PasswordHash { get; set; }
        public byte[] PasswordSalt { get; set; }
    }
}
