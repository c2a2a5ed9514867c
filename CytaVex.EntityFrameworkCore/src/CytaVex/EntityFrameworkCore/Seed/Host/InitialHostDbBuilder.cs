using CytaVex.EntityFrameworkCore.Seed.Roles;

namespace CytaVex.EntityFrameworkCore.Seed.Host
{
    /// <summary>
    /// Seeds what the host needs before anyone can sign in: the Admin and User roles, their
    /// permissions and the first account of each.
    /// </summary>
    public class InitialHostDbBuilder
    {
        private readonly PlatformDbContext _context;

        public InitialHostDbBuilder(PlatformDbContext context)
        {
            _context = context;
        }

        public void Create()
        {
            new CytaVexRolePermissionBuilder(_context).Create();
        }
    }
}
