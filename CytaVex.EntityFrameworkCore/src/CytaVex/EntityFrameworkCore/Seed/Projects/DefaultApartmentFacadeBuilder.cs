/*
 * Seeds three apartment facade rows, named "1" to "3", through the shared context. A row is added
 * only when none with that name exists, so running it again leaves existing data as it is.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using CytaVex.Projects;

namespace CytaVex.EntityFrameworkCore.Seed.Projects
{
    public class DefaultApartmentFacadeBuilder
    {
        private readonly PlatformDbContext _context;
        
        public DefaultApartmentFacadeBuilder(PlatformDbContext context)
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
            // Global query filters are bypassed, so a row they would hide still counts as existing
            // and blocks a second insert.
            var ApartmentFacade = _context.Set<ApartmentFacade>().IgnoreQueryFilters().FirstOrDefault(t => t.Name == name);

            if (ApartmentFacade == null)
            {
                ApartmentFacade = new global::CytaVex.Projects.ApartmentFacade
                {
                    Name = name,
                    Description = name,
                };
                _context.Set<ApartmentFacade>().Add(ApartmentFacade);
                _context.SaveChanges();
            }
        }
    }
}
