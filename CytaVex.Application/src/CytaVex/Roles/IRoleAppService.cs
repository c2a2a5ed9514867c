/*
 * Defines the role service contract: ABP's async CRUD keyed by int, with RoleDto serving as both
 * output and update input. It adds permission listing, loading a role for editing, and filtered
 * role listing.
 */
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using cytaVex.Roles.Dto;
using System.Threading.Tasks;

namespace cytaVex.Roles
{
    public interface IRoleAppService : IAsyncCrudAppService<RoleDto, int, PagedRoleResultRequestDto, CreateRoleDto, RoleDto>
    {
        Task<ListResultDto<PermissionDto>> GetAllPermissions();

        Task<GetRoleForEditOutput> GetRoleForEdit(EntityDto input);

        Task<ListResultDto<RoleListDto>> GetRolesAsync(GetRolesInput input);
    }
}
