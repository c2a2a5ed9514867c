/*
 * Adds to each company that SeedCompanies.Of yields every default supplier category name it lacks,
 * then saves all companies in one SaveChanges call. A second run adds nothing once every name
 * exists.
 */
using Microsoft.EntityFrameworkCore;
using CytaVex.Suppliers;

namespace CytaVex.EntityFrameworkCore.Seed.Categories
{
    /// <summary>
    /// Seeds the default supplier categories of every company; a name already present in a company
    /// is left alone.
    /// </summary>
    public class DefaultCategoriesBuilder
    {
        private static readonly string[] Names =
        [
            "Gros œuvre", "Matériaux", "Électricité", "Plomberie", "Menuiserie", "Peinture", "Carrelage", "Services",
        ];

        private readonly PlatformDbContext _context;

        public DefaultCategoriesBuilder(PlatformDbContext context)
        {
            _context = context;
        }

        public void Create()
        {
            foreach (var companyId in SeedCompanies.Of(_context))
            {
                // Rows hidden by the context's query filters also count as present. The later
                // Contains test is an exact, case-sensitive match, so a differently cased name
                // would still get the default added beside it.
                var existing = _context.Set<Category>().IgnoreQueryFilters()
                    .Where(c => c.CompanyId == companyId)
                    .Select(c => c.Name)
                    .ToList();
                foreach (var name in Names.Where(n => !existing.Contains(n)))
                    _context.Set<Category>().Add(new Category { Name = name, CompanyId = companyId });
            }
            _context.SaveChanges();
        }
    }
}
