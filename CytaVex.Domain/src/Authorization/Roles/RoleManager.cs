/*
 * Reads and writes Role rows through a repository and commits each change at once through the unit
 * of work. Create and update first recompute NormalizedName from Name, so a renamed role stays
 * findable by FindByNameAsync, which compares the upper-invariant input against it.
 */
using CytaVex.Domain;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Authorization.Roles;

public class RoleManager
{
    private readonly IRepository<Role, long> _roleRepo;
    private readonly IUnitOfWork _unitOfWork;

    public RoleManager(IRepository<Role, long> roleRepo, IUnitOfWork unitOfWork)
    {
        _roleRepo = roleRepo;
        _unitOfWork = unitOfWork;
    }

    public IQueryable<Role> Roles => _roleRepo.GetAll();

    /// <summary>
    /// An id that does not parse as a long yields null without a query, whereas GetRoleByIdAsync
    /// throws when the role is missing.
    /// </summary>
    public async Task<Role?> FindByIdAsync(string id)
    {
        if (long.TryParse(id, out var id64))
            return await _roleRepo.GetAll().FirstOrDefaultAsync(r => r.Id == id64);
        return null;
    }

    public async Task<Role?> FindByNameAsync(string name) =>
        await _roleRepo.GetAll().FirstOrDefaultAsync(r => r.NormalizedName == name.ToUpperInvariant());

    public async Task<Role> GetRoleByIdAsync(long id)
    {
        var role = await _roleRepo.GetAll().FirstOrDefaultAsync(r => r.Id == id);
        return role ?? throw new InvalidOperationException($"Role {id} not found.");
    }

    public async Task<IList<Role>> GetAllAsync() =>
        await _roleRepo.GetAll().ToListAsync();

    /// <summary>
    /// Returns Success on every path that completes; a failure surfaces only as an exception from
    /// the repository or the save.
    /// </summary>
    public async Task<IdentityResult> CreateAsync(Role role)
    {
        role.NormalizedName = role.Name?.ToUpperInvariant();
        await _roleRepo.InsertAsync(role);
        await _unitOfWork.SaveChangesAsync();
        return IdentityResult.Success;
    }

    public async Task<IdentityResult> UpdateAsync(Role role)
    {
        role.NormalizedName = role.Name?.ToUpperInvariant();
        await _roleRepo.UpdateAsync(role);
        await _unitOfWork.SaveChangesAsync();
        return IdentityResult.Success;
    }

    public async Task<IdentityResult> DeleteAsync(Role role)
    {
        await _roleRepo.DeleteAsync(role);
        await _unitOfWork.SaveChangesAsync();
        return IdentityResult.Success;
    }
}
