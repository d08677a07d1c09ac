/*
 * Reads the user id by converting the identity's name to a long; Convert.ToInt64 throws on a
 * non-numeric name.
 */
namespace RTLS.Api.Helpers
{
    using System;
    using System.Security.Claims;

    public static class UserHelpers
    {
        public static long GetUserId(this ClaimsPrincipal user)
        {
            return Convert.ToInt64(user.Identity.Name);
        }
    }
}
