/*
 * Entity Framework Core migration that removes the RestOfPayments and TotalPaymentAmount columns
 * from the projects.Apartments table. Down adds them back so the schema can be rolled back.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20250501123356_FixApartmentTable")]
    public partial class FixApartmentTable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping a column deletes its stored values, and nothing here copies them elsewhere
            // first.
            migrationBuilder.DropColumn(
                name: "RestOfPayments",
                schema: "projects",
                table: "Apartments");

            migrationBuilder.DropColumn(
                name: "TotalPaymentAmount",
                schema: "projects",
                table: "Apartments");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Re-added as nullable so existing rows need no default. Rolling back restores the
            // column but not the amounts Up deleted, so every row gets NULL.
            migrationBuilder.AddColumn<decimal>(
                name: "RestOfPayments",
                schema: "projects",
                table: "Apartments",
                type: "decimal(18,2)",
                nullable: true);

            migrationBuilder.AddColumn<decimal>(
                name: "TotalPaymentAmount",
                schema: "projects",
                table: "Apartments",
                type: "decimal(18,2)",
                nullable: true);
        }
    }
}
