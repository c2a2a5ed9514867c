/*
 * Role entity holding its tenant, names, flags, description and its company and permission links.
 * The constructors set NormalizedName to the upper-invariant form of Name, which is the value
 * RoleManager's name lookup compares against.
 */
using System.ComponentModel.DataAnnotations;
using CytaVex.Company;
using CytaVex.Domain;

namespace CytaVex.Authorization.Roles;

public class Role : FullAuditedEntity<long>
{
    public const int MaxDescriptionLength = 5000;

    public string? Name { get; set; }
    public string? NormalizedName { get; set; }
    public int? TenantId { get; set; }
    public string? DisplayName { get; set; }
    public bool IsStatic { get; set; }
    public bool IsDefault { get; set; }
    /// <summary>
    /// Each new instance gets a fresh GUID string as its stamp.
    /// </summary>
    public string ConcurrencyStamp { get; set; } = Guid.NewGuid().ToString();

    [StringLength(MaxDescriptionLength)]
    public string? Description { get; set; }

    // Navigations
    public ICollection<CytaVex.Company.Company> Companies { get; set; } = new List<CytaVex.Company.Company>();
    public ICollection<RolePermission> Permissions { get; set; } = new List<RolePermission>();

    public Role() { }

    public Role(string name) : this()
    {
        Name = name;
        NormalizedName = name?.ToUpperInvariant();
    }

    /// <summary>
    /// The display name becomes Name here, while DisplayName stays null.
    /// </summary>
    public Role(int? tenantId, string displayName) : this()
    {
        TenantId = tenantId;
        Name = displayName;
        NormalizedName = displayName?.ToUpperInvariant();
    }

    public Role(int? tenantId, string name, string displayName) : this()
    {
        TenantId = tenantId;
        Name = name;
        NormalizedName = name?.ToUpperInvariant();
        DisplayName = displayName;
    }
}
