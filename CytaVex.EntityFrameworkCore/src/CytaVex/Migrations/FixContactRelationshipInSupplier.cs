/*
 * Registers an Entity Framework Core migration for PlatformDbContext under the id in its migration
 * attribute, and declares only an empty constructor.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace CytaVex.Migrations
{
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContextAttribute(typeof(global::CytaVex.EntityFrameworkCore.PlatformDbContext))]
    [Microsoft.EntityFrameworkCore.Migrations.MigrationAttribute("20250327060225_FixContactRelationshipInSupplier")]
    public partial class FixContactRelationshipInSupplier : global::Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <summary>
        /// The public parameterless constructor lets EF Core create the migration, and it sets no
        /// state.
        /// </summary>
        public FixContactRelationshipInSupplier()
        {
        }
    }
}
