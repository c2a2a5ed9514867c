/*
 * Seeds the default apartment mode entries, mostly view and nearby-amenity labels written in
 * French, with a find-or-insert step per label. Each label becomes both the Name and the
 * Description of a new Mode row, but only if no Mode already carries that exact name.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using CytaVex.Projects;

namespace CytaVex.EntityFrameworkCore.Seed.Projects
{
    public class DefaultAppartmentModeBuilder
    {
        private readonly PlatformDbContext _context;

        public DefaultAppartmentModeBuilder(PlatformDbContext context)
        {
            _context = context;
        }

        public void Create()
        {
            CreateDefaultModes("Sans-vis-à-vis");
            CreateDefaultModes("Vue sur jardin");
            CreateDefaultModes("Vue sur rue"); 
            CreateDefaultModes("Vue sur la mer");
            CreateDefaultModes("Mosquée");
            CreateDefaultModes("Transport à proximité");
            CreateDefaultModes("proximité des commerces");
            CreateDefaultModes("proximité aerports");
            CreateDefaultModes("proximité écoles");
            CreateDefaultModes("proximité crèches");
            CreateDefaultModes("proximité FAC");
            CreateDefaultModes("proximité collèges");
            CreateDefaultModes("proximité restaurants");
            CreateDefaultModes("proximité Plages");
            CreateDefaultModes("proximité magazins");
        }

        private void CreateDefaultModes(string modeName)
        {
            // IgnoreQueryFilters lets rows hidden by global filters count as matches. The
            // comparison runs in the database, so whether case or accents matter depends on its
            // collation.
            var mode = _context.Set<Mode>().IgnoreQueryFilters()
                .FirstOrDefault(m => m.Name == modeName);

            if (mode == null)
            {
                mode = new Mode
                {
                    Name = modeName,
                    Description = modeName
                };
                _context.Set<Mode>().Add(mode);
                // There is one SaveChanges per new row; labels that already exist cause no write
                // at all.
                _context.SaveChanges();
            }
        }
    }
}
