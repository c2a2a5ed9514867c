/*
 * Defines the user service contract on top of ABP's async CRUD keyed by long. It adds activation
 * and deactivation, role listing, per-tenant language get and set, and password changes. It also
 * covers an update that returns UserDto, permissions by role, and paged audit-log reads alongside
 * audit-log writes.
 */
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using cytaVex.Repositories.Authentication.Dto;
using cytaVex.Roles.Dto;
using cytaVex.Settings;
using cytaVex.Users.Dto;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace cytaVex.Users
{
    public interface IUserAppService : IAsyncCrudAppService<UserDto, long, PagedUserResultRequestDto, CreateUserDto, EditUserDto>
    {
        Task DeActivateAsync(EntityDto<long> user);

        Task ActivateAsync(EntityDto<long> user);

        Task<ListResultDto<RoleDto>> GetRoles();

        Task ChangeLanguage(int? tenantId, long userId, ChangeUserLanguageDto input);

        Task<string> GetSelectedLanguage(int? tenantId, long userId);
        /// <summary>
        /// Both password methods take the same ChangePasswordDto and report the outcome as a bool.
        /// </summary>
        Task<bool> ChangePassword(ChangePasswordDto input);
        Task<bool> ChangePasswordByUserId(ChangePasswordDto input);
        Task<UserDto> UpdateUserAsync(EditUserDto input);
        Task<List<GetUserPermissionsDto>> GetPermissionsByRoleId(GetUserPermissionsInputDto input);
        Task<PagedResultDto<GetAuditLogDto>> GetAllLogsAsync(PagedLogsResultRequestDto input);
        Task SaveAuditLogs(string methodName, string serviceName);
    }
}
