/*
 * Schema migration that EF Core applies to the database of PlatformDbContext: Up adds a lease
 * column and Down removes it again, so the two must stay exact mirrors.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CytaVex.EntityFrameworkCore;
#nullable disable

namespace CytaVex.Migrations
{
    /// <summary>
    /// Ajout de la colonne booléenne <c>ExitMonthInFull</c> sur la table <c>Leases</c>
    /// (schéma <c>rentals</c>), non nullable, valeur par défaut 0.
    /// </summary>
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260824213036_ExitMonthInFull")]
    public partial class ExitMonthInFull : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The default of false fills every existing lease row, which lets a non-nullable
            // column be added to a table that already holds data.
            migrationBuilder.AddColumn<bool>(
                name: "ExitMonthInFull",
                table: "Leases",
                type: "bit",
                nullable: false,
                defaultValue: false,
                schema: "rentals");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Undoes Up and discards any values stored in the column.
            migrationBuilder.DropColumn(
                name: "ExitMonthInFull",
                table: "Leases",
                schema: "rentals");
        }
    }
}
