using System.Linq;
using Abp.EntityFrameworkCore.Repositories;
using Microsoft.EntityFrameworkCore;
using cytaVex.Clients;

namespace cytaVex.EntityFrameworkCore.Seed.Projects
{
    /// <summary>
    /// Seeds the default client groups and then the country list; despite the class name, both
    /// tables are filled here.
    /// </summary>
    public class DefaultGroupsBuilder
    {
        private readonly cytaVexDbContext _context;

        public DefaultGroupsBuilder(cytaVexDbContext context)
        {
            _context = context;
        }

        public void Create()
        {
            // Groups and countries are independent, so reordering these calls changes only the
            // order of the inserted rows.
            CreateDefaultGroups("Client");
            CreateDefaultGroups("Lead");
            CreateDefaultGroups("VIP");
            // Country names are stored exactly as spelled here, and lookup is by exact Name, so
            // correcting a spelling adds a second row and keeps the old one.
            CreateDefaultCountrys("Algérie");
            CreateDefaultCountrys("France");
            CreateDefaultCountrys("Tunisie");
            CreateDefaultCountrys("Maroc");
            CreateDefaultCountrys("Egypte");
            CreateDefaultCountrys("Lybie");
            CreateDefaultCountrys("Mourtanie");
            CreateDefaultCountrys("Mali");
            CreateDefaultCountrys("Niger");
            CreateDefaultCountrys("Nigeria");
            CreateDefaultCountrys("Tchad");
            CreateDefaultCountrys("Espagne");
            CreateDefaultCountrys("Italie");
            CreateDefaultCountrys("Portugal");
            CreateDefaultCountrys("Grèce");
            CreateDefaultCountrys("Allemagne");
            CreateDefaultCountrys("Belgique");
            CreateDefaultCountrys("Pays-Bas");
            CreateDefaultCountrys("Luxembourg");
            CreateDefaultCountrys("Suisse");
            CreateDefaultCountrys("Royaume-Uni");
            CreateDefaultCountrys("Irlande");
            CreateDefaultCountrys("Danemark");
            CreateDefaultCountrys("Suède");
            CreateDefaultCountrys("Norvège");
            CreateDefaultCountrys("Finlande");
            CreateDefaultCountrys("Estonie");
            CreateDefaultCountrys("Lettonie");
            CreateDefaultCountrys("Lituanie");
            CreateDefaultCountrys("Pologne");
            CreateDefaultCountrys("République Tchèque");
        }
        
        private void CreateDefaultGroups(string name)
        {
            // Query filters are ignored so a group hidden by tenant or soft-delete filters still
            // blocks a duplicate.
            var _name = _context.Groups.IgnoreQueryFilters().FirstOrDefault(t => t.Name == name);

            if (_name == null)
            {
                _name = new Group()
                {
                    Name = name,
                };
                _context.Groups.Add(_name);
                _context.SaveChanges();
            }
        }
        
        private void CreateDefaultCountrys(string name)
        {
            // The same find-or-insert rule as groups: match on Name across all filters, and insert
            // only when nothing matches.
            var _name = _context.Countries.IgnoreQueryFilters().FirstOrDefault(t => t.Name == name);

            if (_name == null)
            {
                _name = new Country()
                {
                    Name = name,
                };
                _context.Countries.Add(_name);
                // Each missing country is saved on its own, so a failed insert leaves the
                // countries before it stored.
                _context.SaveChanges();
            }
        }
    }
}
