namespace CytaVex.Authorization.Roles;

/// <summary>
/// Well-known role names for the template's seeded default roles.
/// </summary>
public static class StaticRoleNames
{
    public static class Host
    {
        /// <summary>
        /// Same string as Tenants.Admin, so a name alone does not tell host from tenant role.
        /// </summary>
        public const string Admin = "Admin";
    }

    public static class Tenants
    {
        public const string Admin = "Admin";
        /// <summary>
        /// Only tenants get a seeded plain user role; host has Admin only.
        /// </summary>
        public const string User = "User";
    }
}
