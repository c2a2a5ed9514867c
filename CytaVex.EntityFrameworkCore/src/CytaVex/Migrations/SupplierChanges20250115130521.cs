/*
 * Entity Framework Core migration that drops the Website column from suppliers.Supplier on upgrade
 * and re-adds it as nullable nvarchar(max) on rollback.
 */
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20250115140521_SupplierChanges")]
    public partial class SupplierChanges : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {

            // Dropping the column discards its stored values, so Down cannot recover them.
            migrationBuilder.DropColumn(
                name: "Website",
                schema: "suppliers",
                table: "Supplier");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {

            // Nullable lets existing rows take the new column without a default, so every restored
            // row holds null.
            migrationBuilder.AddColumn<string>(
                name: "Website",
                schema: "suppliers",
                table: "Supplier",
                type: "nvarchar(max)",
                nullable: true);
        }
    }
}
