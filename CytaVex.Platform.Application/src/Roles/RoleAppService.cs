/*
 * Application service for roles and their granted permissions, which are stored separately and
 * keyed by role id. Create and Update first save the role through RoleManager, passing the result
 * to CheckErrors. They then set the permissions and re-read everything through GetAsync, so the
 * caller gets the stored state. Role lists are read without tracking and ordered by id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CytaVex.Api;
using CytaVex.Authorization;
using CytaVex.Authorization.Roles;
using CytaVex.Authorization.Users;
using CytaVex.Company;
using CytaVex.Domain;
using CytaVex.Roles.Dto;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Roles;

/// <summary>
/// Roles and the permissions they grant.
/// </summary>
public class RoleAppService : CytaVexAppServiceBase, IRoleAppService
{
    private readonly RoleManager _roleManager;
    private readonly IPermissionService _permissions;
    private readonly IRepository<UserRole> _userRoles;
    private readonly IRepository<CompanyUser> _companyUsers;

    public RoleAppService(
        RoleManager roleManager,
        IPermissionService permissions,
        IRepository<UserRole> userRoles,
        IRepository<CompanyUser> companyUsers,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _roleManager = roleManager;
        _permissions = permissions;
        _userRoles = userRoles;
        _companyUsers = companyUsers;
    }

    public async Task<RoleDto> GetAsync(long id)
    {
        var role = await _roleManager.GetRoleByIdAsync(id);
        var dto = ObjectMapper.Map<RoleDto>(role);
        dto.GrantedPermissions = await _permissions.GetGrantedPermissionsAsync(id);
        return dto;
    }

    public async Task<RoleDto> CreateAsync(CreateRoleDto input)
    {
        // The tenant comes from the current user. A missing DisplayName falls back to Name, so
        // Name "admin" with no display name gives "admin".
        var role = new Role(CurrentUser.TenantId, input.Name, input.DisplayName ?? input.Name)
        {
            Description = input.Description,
        };
        CheckErrors(await _roleManager.CreateAsync(role));
        // Permissions are set only after the create step, using role.Id. A null list is passed as
        // empty.
        await _permissions.SetGrantedPermissionsAsync(role.Id, input.GrantedPermissions ?? []);
        return await GetAsync(role.Id);
    }

    public async Task<RoleDto> UpdateAsync(RoleDto input)
    {
        var role = await _roleManager.GetRoleByIdAsync(input.Id);
        role.Name = input.Name;
        // The same fallback as create: a null DisplayName becomes the Name.
        role.DisplayName = input.DisplayName ?? input.Name;
        role.Description = input.Description;
        CheckErrors(await _roleManager.UpdateAsync(role));
        await _permissions.SetGrantedPermissionsAsync(role.Id, input.GrantedPermissions ?? []);
        return await GetAsync(role.Id);
    }

    public async Task DeleteAsync(long id)
    {
        var role = await _roleManager.GetRoleByIdAsync(id);
        CheckErrors(await _roleManager.DeleteAsync(role));
    }

    /// <summary>
    /// The names come from the fixed RolePermissions.AllPermissions list, so the task is already
    /// complete when returned.
    /// </summary>
    public Task<ListResultDto<PermissionDto>> GetAllPermissions() =>
        Task.FromResult(new ListResultDto<PermissionDto>(
            RolePermissions.AllPermissions.Select(name => new PermissionDto { Name = name }).ToList()));

    public async Task<List<RoleDto>> GetAllRolesWithDetails()
    {
        var roles = await GetAllRolesWithBasicDetails();
        foreach (var role in roles)
        {
            // One permission query per role, run one after another.
            role.GrantedPermissions = await _permissions.GetGrantedPermissionsAsync(role.Id);
        }
        return roles;
    }

    public async Task<List<RoleDto>> GetAllRolesWithBasicDetails()
    {
        var roles = await _roleManager.Roles.AsNoTracking().OrderBy(role => role.Id).ToListAsync();
        return roles.Select(role => ObjectMapper.Map<RoleDto>(role)).ToList();
    }

    /// <summary>
    /// Each granted permission name is wrapped in a PermissionDto.
    /// </summary>
    public async Task<List<PermissionDto>> GetAllPermissionsByRoleIdAsync(long roleId) =>
        (await _permissions.GetGrantedPermissionsAsync(roleId))
            .Select(name => new PermissionDto { Name = name })
            .ToList();

    /// <summary>
    /// A role is in use while a user holds it or a company membership gives it.
    /// </summary>
    public async Task<bool> IsRoleBeingUsedAnywhere(long roleId) =>
        await _userRoles.GetAll().AnyAsync(userRole => userRole.RoleId == roleId)
        || await _companyUsers.GetAll().AnyAsync(member => member.RoleId == roleId);
}
