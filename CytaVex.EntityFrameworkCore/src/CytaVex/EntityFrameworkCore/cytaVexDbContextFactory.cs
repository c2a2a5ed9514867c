using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.Extensions.Configuration;
using cytaVex.Configuration;
using cytaVex.Web;

namespace cytaVex.EntityFrameworkCore
{
    /* This class is needed to run "dotnet ef ..." commands from command line on development. Not used anywhere else */
    public class cytaVexDbContextFactory : IDesignTimeDbContextFactory<cytaVexDbContext>
    {
        /// <summary>
        /// Reads the "Default" connection string from the web project's content root. If that
        /// string is missing, UseSqlServer receives null.
        /// </summary>
        public cytaVexDbContext CreateDbContext(string[] args)
        {
            var builder = new DbContextOptionsBuilder<cytaVexDbContext>();
            var configuration = AppConfigurations.Get(WebContentDirectoryFinder.CalculateContentRootFolder());

            cytaVexDbContextConfigurer.Configure(builder, configuration.GetConnectionString("Default"));

            return new cytaVexDbContext(builder.Options);
        }
    }
}
