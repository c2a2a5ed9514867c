/*
 * Seeds the apartment type list, F1 through F8 plus "F1 Bis". Each missing name is inserted, with
 * the name reused as its description.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using CytaVex.Projects;

namespace CytaVex.EntityFrameworkCore.Seed.Projects
{
    public class DefaultApartmentTypeBuilder
    {
        
        private readonly PlatformDbContext _context;

        public DefaultApartmentTypeBuilder(PlatformDbContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Names are processed in order, with one lookup and at most one insert each.
        /// </summary>
        public void Create()
        {
            CreateDefaultAppartmentTypes("F1");
            CreateDefaultAppartmentTypes("F1 Bis");
            CreateDefaultAppartmentTypes("F2");
            CreateDefaultAppartmentTypes("F3");
            CreateDefaultAppartmentTypes("F4");
            CreateDefaultAppartmentTypes("F5");
            CreateDefaultAppartmentTypes("F6");
            CreateDefaultAppartmentTypes("F7");
            CreateDefaultAppartmentTypes("F8");
        }

        private void CreateDefaultAppartmentTypes(string name)
        {
            var appartmentType = _context.Set<ApartmentType>().IgnoreQueryFilters().FirstOrDefault(t => t.Name == name);

            if (appartmentType == null)
            {
                appartmentType = new ApartmentType
                {
                    Name = name,
                    Description = name,
                };
                _context.Set<ApartmentType>().Add(appartmentType);
                // Saving after each insert commits the row before the next name is looked up. If a
                // name were listed twice, the second call would find the saved row and skip it.
                _context.SaveChanges();
            }
        }
    }
}
