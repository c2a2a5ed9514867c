/*
 * Declares an Entity Framework Core migration for PlatformDbContext; the id in its Migration
 * attribute orders it among the other migrations.
 */
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260814094651_AddVatRateSettings")]
    public partial class AddVatRateSettings : Migration
    {
        /// <summary>
        /// Empty parameterless constructor, which lets EF Core tooling create the migration.
        /// </summary>
        public AddVatRateSettings()
        {
        }
    }
}
