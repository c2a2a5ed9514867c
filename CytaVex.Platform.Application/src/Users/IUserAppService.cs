/*
 * Declares user operations: create, read, update, delete and paging of users, language and
 * password changes, permissions by role, and reading or writing audit logs and the trail of one
 * record.
 */
using System.Collections.Generic;
using CytaVex.Domain;
using CytaVex.Repositories.Authentication.Dto;
using CytaVex.Users.Dto;
using System.Threading.Tasks;
using CytaVex.Enums;

namespace CytaVex.Users;

public interface IUserAppService
{
    public Task<UserDto> GetAsync(long id);
    public Task<PagedResultDto<UserDto>> GetAllAsync(PagedUserResultRequestDto input);

    public Task<UserDto> CreateAsync(CreateUserDto input);

    /// <summary>
    /// UpdateAsync and UpdateUserAsync both take EditUserDto and return UserDto.
    /// </summary>
    public Task<UserDto> UpdateAsync(EditUserDto input);

    public Task DeleteAsync(long id);

    public Task<List<UserDto>> GetAllUsers();
    /// <summary>
    /// Takes a nullable tenant id along with the user id.
    /// </summary>
    public Task ChangeLanguage(int? tenantId, long userId, ChangeUserLanguageDto input);

    /// <summary>
    /// Premier changement de mot de passe, demandé à la connexion.
    /// </summary>
    public Task ChangePasswordOnFirstUseAsync(long userId, string currentPassword, string newPassword);

    /// <summary>
    /// Tells whether the user still has to change the password; ChangePasswordOnFirstUseAsync above
    /// is the call that does it and requires the current password.
    /// </summary>
    public Task<bool> MustChangePasswordAsync(long userId);

    /// <summary>
    /// Takes a LoginResult along with the target user id and reports the outcome only as a bool.
    /// </summary>
    public Task<bool> ResetPasswordByUserId(LoginResult loginResult, long userId, string newPassword);
    public Task<UserDto> UpdateUserAsync(EditUserDto input);
    public Task<List<GetUserPermissionsDto>> GetPermissionsByRoleId(GetUserPermissionsInputDto input);
    public Task<PagedResultDto<GetAuditLogDto>> GetAllLogsAsync(PagedLogsResultRequestDto input);
    /// <summary>
    /// entityName and entityId are plain strings.
    /// </summary>
    public Task<RecordTrailDto> GetRecordTrailAsync(string entityName, string entityId);
    public Task SaveAuditLogs(string methodName, string serviceName);
}
