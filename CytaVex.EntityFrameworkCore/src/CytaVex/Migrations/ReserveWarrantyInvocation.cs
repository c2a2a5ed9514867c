/*
 * Adds two columns to the sav.Reserves table when the migration is applied and drops them when it
 * is rolled back, so Down exactly reverses Up.
 */
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260823105149_ReserveWarrantyInvocation")]
    public partial class ReserveWarrantyInvocation : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows get NULL and need no default value.
            migrationBuilder.AddColumn<int>(
                name: "InvokedWarrantyKind",
                schema: "sav",
                table: "Reserves",
                type: "int",
                nullable: true);

            // Non-nullable, so the default of false fills every existing row when the column is
            // added.
            migrationBuilder.AddColumn<bool>(
                name: "IsOutOfWarranty",
                schema: "sav",
                table: "Reserves",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards any values already stored in them.
            migrationBuilder.DropColumn(
                name: "InvokedWarrantyKind",
                schema: "sav",
                table: "Reserves");

            migrationBuilder.DropColumn(
                name: "IsOutOfWarranty",
                schema: "sav",
                table: "Reserves");
        }
    }
}
