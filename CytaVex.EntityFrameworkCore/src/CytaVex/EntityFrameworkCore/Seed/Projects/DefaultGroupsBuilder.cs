using System.Linq;
using Microsoft.EntityFrameworkCore;
using CytaVex.Clients;

namespace CytaVex.EntityFrameworkCore.Seed.Projects
{
    /// <summary>
    /// Seeds the default client groups. The country list it also filled went with the Country
    /// table (countries are plain text since CountryAndCityAsText).
    /// </summary>
    public class DefaultGroupsBuilder
    {
        private readonly PlatformDbContext _context;

        public DefaultGroupsBuilder(PlatformDbContext context)
        {
            _context = context;
        }

        public void Create()
        {
            CreateDefaultGroups("Client");
            CreateDefaultGroups("Lead");
            CreateDefaultGroups("VIP");
        }
        
        private void CreateDefaultGroups(string name)
        {
            // Query filters are ignored so a group hidden by tenant or soft-delete filters still
            // blocks a duplicate.
            var _name = _context.Set<Group>().IgnoreQueryFilters().FirstOrDefault(t => t.Name == name);

            if (_name == null)
            {
                _name = new Group()
                {
                    Name = name,
                };
                _context.Set<Group>().Add(_name);
                _context.SaveChanges();
            }
        }
        
    }
}
