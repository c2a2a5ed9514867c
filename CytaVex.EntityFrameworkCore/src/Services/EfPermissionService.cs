/*
 * Reads and replaces the permission names granted to a role, stored as RolePermission rows.
 */
using Microsoft.EntityFrameworkCore;
using CytaVex.Authorization;
using CytaVex.Domain;

namespace CytaVex.EntityFrameworkCore.Services;

public sealed class EfPermissionService : IPermissionService
{
    private readonly PlatformDbContext _context;

    public EfPermissionService(PlatformDbContext context) => _context = context;

    /// <summary>
    /// Rows with IsGranted false are left out.
    /// </summary>
    public async Task<List<string>> GetGrantedPermissionsAsync(long roleId)
        => await _context.RolePermissions
            .Where(rp => rp.RoleId == roleId && rp.IsGranted)
            .Select(rp => rp.Name)
            .ToListAsync();

    /// <summary>
    /// Deletes every row of the role, granted or not, then inserts one granted row per name, all in
    /// one save; an empty list leaves the role with no rows.
    /// </summary>
    public async Task SetGrantedPermissionsAsync(long roleId, IEnumerable<string> permissionNames)
    {
        var existing = await _context.RolePermissions.Where(rp => rp.RoleId == roleId).ToListAsync();
        _context.RolePermissions.RemoveRange(existing);

        var newList = permissionNames.Select(name => new RolePermission
        {
            RoleId = roleId,
            Name = name,
            IsGranted = true
        }).ToList();

        await _context.RolePermissions.AddRangeAsync(newList);
        await _context.SaveChangesAsync();
    }
}
