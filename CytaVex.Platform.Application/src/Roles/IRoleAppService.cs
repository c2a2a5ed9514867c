/*
 * Declares role operations: create, read, update and delete by id, listing roles with full or
 * basic details, listing permissions overall or for one role, and checking whether a role is used.
 */
using CytaVex.Domain;
using CytaVex.Roles.Dto;

namespace CytaVex.Roles;

public interface IRoleAppService
{
    Task<RoleDto> GetAsync(long id);
    Task<RoleDto> CreateAsync(CreateRoleDto input);
    Task<RoleDto> UpdateAsync(RoleDto input);
    Task DeleteAsync(long id);
    Task<ListResultDto<PermissionDto>> GetAllPermissions();
    Task<List<RoleDto>> GetAllRolesWithDetails();
    Task<List<RoleDto>> GetAllRolesWithBasicDetails();
    Task<List<PermissionDto>> GetAllPermissionsByRoleIdAsync(long roleId);
    Task<bool> IsRoleBeingUsedAnywhere(long roleId);
}
