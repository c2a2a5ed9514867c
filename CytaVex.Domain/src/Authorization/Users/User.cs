using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Company;

namespace CytaVex.Authorization.Users;

/// <summary>Local business user.</summary>
public class User : FullAuditedEntity<long>
{
    /// <summary>Gets or sets the optimistic concurrency stamp.</summary>
    public string? ConcurrencyStamp { get; set; } = Guid.NewGuid().ToString();

    /// <summary>Default password used when adding a user.</summary>
    public const string DefaultPassword = "123qwe";

    /// <summary>Name for the reserved first user of every tenant (<c>admin</c>).</summary>
    public const string AdminUserName = "admin";

    /// <summary>Generates a random initial password.</summary>
    /// <returns>A random password string.</returns>
    public static string CreateRandomPassword() => Guid.NewGuid().ToString("N").Substring(0, 16);

    /// <summary>
    /// Creates the first user of a provisioned tenant, named <see cref="AdminUserName"/>.
    /// </summary>
    public static User CreateTenantAdminUser(int? tenantId, string emailAddress)
    {
        // The tenant admin is created with the reserved name and no password hash; a password has
        // to be set separately.
        var user = new User
        {
            TenantId = tenantId,
            UserName = AdminUserName,
            Name = AdminUserName,
            Surname = AdminUserName,
            EmailAddress = emailAddress,
        };
        // The normalized names are set here because lookups by name and email use the uppercase
        // forms.
        user.SetNormalizedNames();
        return user;
    }

    /// <summary>Whether the user account is active.</summary>
    public bool IsActive { get; set; } = true;

    /// <summary>Sets the uppercase (normalized) forms of the login name and email for lookup.</summary>
    public void SetNormalizedNames()
    {
        // Invariant uppercasing keeps lookups independent of the current culture; a null name or
        // email stays null.
        NormalizedUserName = UserName?.ToUpperInvariant();
        NormalizedEmailAddress = EmailAddress?.ToUpperInvariant();
    }

    /// <summary>Gets or sets the login name.</summary>
    public string? UserName { get; set; }

    /// <summary>Gets or sets the normalized login name.</summary>
    public string? NormalizedUserName { get; set; }

    /// <summary>Gets or sets the email address.</summary>
    public string? EmailAddress { get; set; }

    /// <summary>Gets or sets the normalized email address.</summary>
    public string? NormalizedEmailAddress { get; set; }

    /// <summary>Gets or sets whether the email address is confirmed.</summary>
    public bool IsEmailConfirmed { get; set; }

    /// <summary>Gets or sets the password hash.</summary>
    public string? PasswordHash { get; set; }

    /// <summary>Alias for the email address (desktop naming).</summary>
    public string? Email
    {
        // This is only an alias over EmailAddress, so setting it does not update
        // NormalizedEmailAddress.
        get => EmailAddress;
        set => EmailAddress = value;
    }

    /// <summary>Alias for the password hash (desktop naming).</summary>
    public string? Password
    {
        // This holds the stored hash, not plain text; assigning a raw password here would store it
        // unhashed.
        get => PasswordHash;
        set => PasswordHash = value;
    }

    /// <summary>Alias for the email confirmation flag (desktop naming).</summary>
    public bool EmailConfirmed
    {
        get => IsEmailConfirmed;
        set => IsEmailConfirmed = value;
    }

    /// <summary>Gets or sets the security stamp (invalidates signed-in users).</summary>
    public string? SecurityStamp { get; set; }

    /// <summary>Gets or sets the mobile phone number.</summary>
    public string? PhoneNumber { get; set; }

    /// <summary>Gets or sets whether the phone number is confirmed.</summary>
    public bool IsPhoneNumberConfirmed { get; set; }

    /// <summary>Gets or sets whether two-factor authentication is enabled.</summary>
    public bool IsTwoFactorEnabled { get; set; }

    /// <summary>Gets or sets whether account lockout is enabled.</summary>
    public bool IsLockoutEnabled { get; set; }

    /// <summary>Gets or sets the lockout end time (UTC).</summary>
    public DateTime? LockoutEndDateUtc { get; set; }

    /// <summary>Gets or sets the failed login attempt count.</summary>
    public int AccessFailedCount { get; set; }

    /// <summary>Gets or sets the number of the tenant the user belongs to.</summary>
    public int? TenantId { get; set; }

    /// <summary>Gets or sets whether the user must change their password at next login (tenant first login).</summary>
    public bool MustChangePassword { get; set; }

    /// <summary>Gets or sets the first name.</summary>
    public string? Name { get; set; }

    /// <summary>Gets or sets the last name.</summary>
    public string? Surname { get; set; }

    /// <summary>Gets or sets the date of birth.</summary>
    public DateTime? DateOfBirth { get; set; }

    /// <summary>Gets or sets the phone number (secondary).</summary>
    public string? PhoneNo { get; set; }

    /// <summary>Gets or sets the sex (Male/Female).</summary>
    public Sex Sex { get; set; }

    /// <summary>Gets or sets the preferred language.</summary>
    public Language Language { get; set; }

    /// <summary>Gets or sets the number of the profile picture.</summary>
    public Guid? ProfilePictureId { get; set; }

    /// <summary>Gets or sets the companies the user belongs to (M:N).</summary>
    public ICollection<CompanyUser> CompanyUsers { get; set; } = new List<CompanyUser>();

    /// <summary>Gets the explicit role assignments (UserRoles).</summary>
    public ICollection<UserRole> Roles { get; set; } = new List<UserRole>();
}
