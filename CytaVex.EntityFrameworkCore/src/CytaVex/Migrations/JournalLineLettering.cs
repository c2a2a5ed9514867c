/*
 * Declares an Entity Framework Core migration bound to PlatformDbContext; EF Core finds it through
 * the attributes and orders migrations by their id strings.
 */
namespace CytaVex.Migrations
{
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContextAttribute(typeof(global::CytaVex.EntityFrameworkCore.PlatformDbContext))]
    [Microsoft.EntityFrameworkCore.Migrations.MigrationAttribute("20260911081153_JournalLineLettering")]
    public partial class JournalLineLettering : global::Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <summary>
        /// EF Core creates migrations through a public parameterless constructor.
        /// </summary>
        public JournalLineLettering()
        {
        }
    }
}
