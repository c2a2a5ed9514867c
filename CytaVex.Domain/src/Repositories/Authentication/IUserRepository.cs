/*
 * Loads permission DTOs from a role-based input asynchronously, and returns a nullable user id
 * synchronously.
 */
using CytaVex.Repositories.Authentication.Dto;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Repositories.Authentication
{
    public interface IUserRepository
    {
        Task<List<GetUserPermissionsDto>> GetPermissionByRoleId(GetUserPermissionsInputDto input);
        long? GetUserId();
    }
}
