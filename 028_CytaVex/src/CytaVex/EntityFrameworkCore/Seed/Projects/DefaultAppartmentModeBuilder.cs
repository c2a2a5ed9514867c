using System.Linq;
using Abp.EntityFrameworkCore.Repositories;
using Microsoft.EntityFrameworkCore;
using cytaVex.Projects;

namespace cytaVex.EntityFrameworkCore.Seed.Projects
{
    /// <summary>
    /// Seeds the fixed list of surroundings and views as Mode rows, each name also used as its
    /// description.
    /// </summary>
    public class DefaultAppartmentModeBuilder
    {
        private readonly cytaVexDbContext _context;

        public DefaultAppartmentModeBuilder(cytaVexDbContext context)
        {
            _context = context;
        }

        public void Create()
        {
            // The names are stored exactly as written, accents and casing included; changing the
            // spelling of an entry adds a new row on the next run instead of renaming the old one.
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
            // Query filters are ignored so a soft-deleted or filtered mode with the same name
            // still counts as present.
            var mode = _context.Modes.IgnoreQueryFilters()
                .FirstOrDefault(m => m.Name == modeName);

            if (mode == null)
            {
                mode = new Mode
                {
                    Name = modeName,
                    Description = modeName
                };
                _context.Modes.Add(mode);
                _context.SaveChanges();
            }
        }
    }
}
