/*
 * Seeds a default company and points existing data at it. Create first loads the roles flagged
 * IsDefault. If any company exists, it gives the first one those roles only when it has none,
 * makes it current and stops. Otherwise it saves a new company named "Enterprise" with those roles
 * and makes it current. It then links the users with normalized names ADMIN and USER under the
 * Admin and User roles. Finally it stamps the new id onto every ICompanyEntity row whose CompanyId
 * is empty or null.
 */
using Microsoft.EntityFrameworkCore;
using CytaVex.Authorization.Users;
using CytaVex.Company;
using CytaVex.Company.Services;

namespace CytaVex.EntityFrameworkCore.Seed.Company;

public class DefaultCompanyCreator
{
    private readonly PlatformDbContext _context;
    private readonly ICompanyContextService _companyContextService;

    /// <summary>
    /// When no service is passed, the current company id is kept only in the nested in-memory
    /// class, visible to nothing outside this instance.
    /// </summary>
    public DefaultCompanyCreator(PlatformDbContext context, ICompanyContextService? companyContextService = null)
    {
        _context = context;
        _companyContextService = companyContextService ?? new NullCompanyContextService();
    }

    public void Create()
    {
        // This query keeps the context's query filters, unlike the later lookups. Both branches
        // share the resulting list.
        var allRoles = _context.Roles
            .Where(r => r.IsDefault)
            .ToList();

        // If a company already exists, make sure it has the default roles
        // and select it as the current company.
        if (_context.Companies.Any())
        {
            var existingCompany = _context.Companies.Include(c => c.Roles).FirstOrDefault();
            // Any() and this Include query are separate round trips. If the row is gone by the
            // second one, the method returns without selecting a company.
            if (existingCompany is null)
            {
                return;
            }

            // Roles that are already assigned stay untouched. Only a null or empty collection is
            // replaced, and only then is anything saved.
            if (existingCompany.Roles is null || existingCompany.Roles.Count == 0)
            {
                existingCompany.Roles = allRoles;
                _context.SaveChanges();
            }

            _companyContextService.SetCurrentCompanyId(existingCompany.Id);
            return;
        }

        // Creating the id here lets the same value serve the context service, the CompanyUser
        // links and the final stamping.
        var companyId = Guid.NewGuid();

        var defaultCompany = new CytaVex.Company.Company
        {
            Id = companyId,
            Name = "Enterprise",
            Roles = allRoles
        };

        _context.Companies.Add(defaultCompany);
        _context.SaveChanges();
        // The company is selected only after the save succeeds, because a failing save throws
        // before this line.
        _companyContextService.SetCurrentCompanyId(companyId);

        // Look up roles and users by name, ignoring query filters.
        var allSeededRoles = _context.Roles.IgnoreQueryFilters().ToList();
        // Both roles must exist under these exact names, even with filters ignored. A missing one
        // throws after the company has already been saved.
        var adminRole = allSeededRoles.FirstOrDefault(r => r.Name == "Admin")
            ?? throw new Exception("Admin role not found");
        var userRole = allSeededRoles.FirstOrDefault(r => r.Name == "User")
            ?? throw new Exception("User role not found");

        // The seeded accounts are "admin" and "user": matched on the normalized name, so the
        // lookup does not depend on the database collation.
        var defaultAdmin = _context.Users.IgnoreQueryFilters().FirstOrDefault(u => u.NormalizedUserName == "ADMIN");
        var defaultUser = _context.Users.IgnoreQueryFilters().FirstOrDefault(u => u.NormalizedUserName == "USER");

        // A missing seeded account is skipped, while a missing role throws. This single save
        // writes zero, one or two links.
        if (defaultAdmin is not null)
        {
            _context.CompanyUsers.Add(new CompanyUser
            {
                UserId = defaultAdmin.Id,
                CompanyId = companyId,
                RoleId = adminRole.Id
            });
        }

        if (defaultUser is not null)
        {
            _context.CompanyUsers.Add(new CompanyUser
            {
                UserId = defaultUser.Id,
                CompanyId = companyId,
                RoleId = userRole.Id
            });
        }

        _context.SaveChanges();

        // Assign CompanyId to all existing entities that implement ICompanyEntity
        var companyEntityType = typeof(ICompanyEntity);
        // Reflection picks every DbSet<T> property on the context whose T implements
        // ICompanyEntity. Entity types without such a property are never visited.
        var dbSetProperties = _context.GetType().GetProperties()
            .Where(p => p.PropertyType.IsGenericType && 
                       p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>) &&
                       companyEntityType.IsAssignableFrom(p.PropertyType.GetGenericArguments()[0]));

        foreach (var dbSetProperty in dbSetProperties)
        {
            var entityType = dbSetProperty.PropertyType.GetGenericArguments()[0];
            // Set<T>() is called through reflection because T is only known at run time.
            // Type.EmptyTypes selects the parameterless overload.
            var dbSet = typeof(DbContext).GetMethod("Set", Type.EmptyTypes)?.MakeGenericMethod(entityType)?.Invoke(_context, null);
            
            if (dbSet != null)
            {
                // Get all entities that implement ICompanyEntity and have no CompanyId (or CompanyId is default)
                var entities = typeof(EntityFrameworkQueryableExtensions).GetMethods().Single(m => m.Name == "IgnoreQueryFilters" && m.GetParameters().Length == 1).MakeGenericMethod(entityType).Invoke(null, new object[] { dbSet }) as IQueryable<ICompanyEntity>;
                // Calling IgnoreQueryFilters generically means filtered-out rows are stamped too.
                // The cast to IQueryable<ICompanyEntity> works through interface covariance.
                var entitiesToUpdate = entities?.Where(e => e.CompanyId == Guid.Empty || e.CompanyId == null).ToList();

                if (entitiesToUpdate != null && entitiesToUpdate.Any())
                {
                    foreach (var entity in entitiesToUpdate)
                    {
                        // Attach entity if not tracked
                        if (_context.Entry(entity).State == EntityState.Detached)
                        {
                            // Attaching any untracked row lets the CompanyId change be detected by
                            // the save below.
                            _context.Attach(entity);
                        }

                        entity.CompanyId = companyId;
                    }
                }
            }
        }

        // One save writes the stamped CompanyId values for every entity type together.
        _context.SaveChanges();
    }

    /// <summary>
    /// Fallback ICompanyContextService used when no company context service is supplied.
    /// In-memory only.
    /// </summary>
    private sealed class NullCompanyContextService : ICompanyContextService
    {
        /// <summary>
        /// The id lives only in this instance. The events accept and drop handlers, so no
        /// subscriber is ever notified.
        /// </summary>
        public Guid? CurrentCompanyId { get; set; }

        public void SetCurrentCompanyId(Guid? companyId) => CurrentCompanyId = companyId;
        public Guid? GetCurrentCompanyId() => CurrentCompanyId;
        public event EventHandler<Guid?>? CompanyChanged
        {
            add { }
            remove { }
        }
        public event EventHandler<Guid?>? CompaniesDetailsChanged
        {
            add { }
            remove { }
        }

        public void NotifyCompaniesDetailsChanged()
        {
        }
    }
}
