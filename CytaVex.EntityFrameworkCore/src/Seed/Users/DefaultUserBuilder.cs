/*
 * Seeds a user for a tenant with a hashed password and one role link, or returns the matching user
 * untouched if one already exists.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using CytaVex.Authorization.Users;
using CytaVex.Authorization.Roles;

namespace CytaVex.EntityFrameworkCore.Seed.Users;

public class DefaultUserBuilder
{
    private readonly PlatformDbContext _context;

    public DefaultUserBuilder(PlatformDbContext context)
    {
        _context = context;
    }

    public User CreateDefaultUserIfNotExist(
        string userName,
        string email,
        string name,
        string surName,
        string password,
        int? tenantId,
        long roleId)
    {
        // A match needs tenant, user name and email all equal, ignoring query filters; an existing
        // match keeps its password and roles as they are.
        var existingUser = _context.Users
            .IgnoreQueryFilters()
            .FirstOrDefault(u => u.TenantId == tenantId && u.UserName == userName && u.EmailAddress == email);

        if (existingUser is not null)
        {
            return existingUser;
        }

        // Built with default PasswordHasherOptions, so hashes use the library's default format and
        // iteration settings.
        var hasher = new PasswordHasher<User>(new OptionsWrapper<PasswordHasherOptions>(new PasswordHasherOptions()));

        var user = User.CreateTenantAdminUser(tenantId, email);
        user.UserName = userName;
        user.Name = name;
        user.Surname = surName;
        user.PasswordHash = hasher.HashPassword(user, password);
        user.MustChangePassword = true;
        user.IsEmailConfirmed = true;
        user.IsActive = true;
        user.SetNormalizedNames();

        _context.Users.Add(user);
        // Saved first so user.Id is set before the role link below refers to it.
        _context.SaveChanges();

        // Assign role
        _context.UserRoles.Add(new UserRole
        {
            UserId = user.Id,
            RoleId = roleId
        });
        _context.SaveChanges();

        return user;
    }
}
