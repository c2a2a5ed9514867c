using System.Linq;
using Abp.EntityFrameworkCore.Repositories;
using Microsoft.EntityFrameworkCore;
using cytaVex.Projects;

namespace cytaVex.EntityFrameworkCore.Seed.Projects
{
    /// <summary>
    /// Seeds the facade names "1", "2" and "3", using each name as its description too.
    /// </summary>
    public class DefaultApartmentFacadeBuilder
    {
        private readonly cytaVexDbContext _context;
        
        public DefaultApartmentFacadeBuilder(cytaVexDbContext context)
        {
            _context = context;
        }

        public void Create()
        {
            CreateDefaultAppartmentFacades("1");
            CreateDefaultAppartmentFacades("2");
            CreateDefaultAppartmentFacades("3");
        }

        private void CreateDefaultAppartmentFacades(string name)
        {
            // Matching is by Name only and ignores query filters, so a soft-deleted or
            // tenant-scoped facade with the same name stops a duplicate insert.
            var ApartmentFacade = _context.AppartmentFacades.IgnoreQueryFilters().FirstOrDefault(t => t.Name == name);

            if (ApartmentFacade == null)
            {
                ApartmentFacade = new global::cytaVex.Projects.ApartmentFacade
                {
                    Name = name,
                    Description = name,
                };
                _context.AppartmentFacades.Add(ApartmentFacade);
                // Saving after each insert writes every missing name separately; one failure
                // leaves the earlier names stored.
                _context.SaveChanges();
            }
        }
    }
}
