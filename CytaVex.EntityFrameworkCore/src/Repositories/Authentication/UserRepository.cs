/*
 * Repository for User entities keyed by long. On top of the shared EF base it adds two lookups.
 * One returns the permission names the injected permission service grants to a role, shaped into
 * DTOs. The other returns the current user's id from the injected current-user source. Neither
 * method reads the database context directly.
 */
using Microsoft.EntityFrameworkCore;
using CytaVex.Domain;
using CytaVex.Repositories.Authentication;
using CytaVex.Repositories.Authentication.Dto;
using CytaVex.Authorization.Users;

namespace CytaVex.EntityFrameworkCore.Repositories.Authentication
{
 public class UserRepository : CytaVexRepositoryBase<User, long>, IUserRepository
 {  
        private readonly IPermissionService _permissionService;
        private readonly ICurrentUser _currentUser;

        public UserRepository(
          PlatformDbContext context,
          IPermissionService permissionService,
          ICurrentUser currentUser) : base(context)
     {
         _permissionService = permissionService;
         _currentUser = currentUser;
     }
  
        public async Task<List<GetUserPermissionsDto>> GetPermissionByRoleId(GetUserPermissionsInputDto input)
        {
            // A missing RoleId returns an empty list without calling the permission service.
            if (!input.RoleId.HasValue)
            {
                return new List<GetUserPermissionsDto>();
            }

            var grantedPermissionNames = await _permissionService.GetGrantedPermissionsAsync(input.RoleId.Value);

            // Every entry is marked as granted. DistinctBy keeps the first entry for each name, so
            // a name the service reports twice appears once.
            return grantedPermissionNames
                .Select(name => new GetUserPermissionsDto
                {
                    Name = name,
                    RoleId = input.RoleId.Value,
                    IsGranted = true
                })
                .DistinctBy(s => s.Name)
                .ToList();
        }

        public long? GetUserId()
        {  
            // A null or non-positive id maps to 0, so the result is never null. For example, -5
            // gives 0 and 12 gives 12.
            return _currentUser.UserId is null or <= 0 ? 0 : _currentUser.UserId;
        } 
    }
}
