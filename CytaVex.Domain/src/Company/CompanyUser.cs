using System;
using CytaVex.Authorization.Roles;
using CytaVex.Authorization.Users;

namespace CytaVex.Company;

/// <summary>
/// Membership of a user in a company, keyed (UserId, CompanyId), with an optional role there.
/// </summary>
public class CompanyUser
{
    public long UserId { get; set; }
    public Guid CompanyId { get; set; }
    public long? RoleId { get; set; }

    public User User { get; set; }
    public Company Company { get; set; }
    public Role UserRole { get; set; }
}
