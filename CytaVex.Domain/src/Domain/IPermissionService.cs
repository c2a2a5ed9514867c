/*
 * Reads the permission names granted to a role, and sets that role's permissions, by its long id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Domain
{
    public interface IPermissionService
    {
        Task<List<string>> GetGrantedPermissionsAsync(long roleId);
        Task SetGrantedPermissionsAsync(long roleId, IEnumerable<string> permissionNames);
    }
}
