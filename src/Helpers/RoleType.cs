namespace RTLS.Api.Helpers
{
    /// <summary>
    /// The role names that UserService stores on a user and the tokens carry.
    /// </summary>
    public static class RoleType
    {
        public const string AdminRoleName = "admin";
    }
}
