/*
 * An Entity Framework Core migration, tied to PlatformDbContext, that drops the IsCancelled column
 * from projects.Apartments on upgrade and restores it as a non-nullable bit on rollback.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(EntityFrameworkCore.PlatformDbContext))]
    [Migration("20250420092415_RemoveTheUnnecessaryIsCancelledColumnFromApartmentTable")]
    public partial class RemoveTheUnnecessaryIsCancelledColumnFromApartmentTable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards the values stored in it, so Down can bring back the
            // column but not its data.
            migrationBuilder.DropColumn(
                name: "IsCancelled",
                schema: "projects",
                table: "Apartments");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Because the column is non-nullable, the default of false fills every existing row,
            // whatever the row held before the drop.
            migrationBuilder.AddColumn<bool>(
                name: "IsCancelled",
                schema: "projects",
                table: "Apartments",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }
    }
}
