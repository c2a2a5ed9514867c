/*
 * Adds a nullable, unbounded text column named Blocks to the PrintTemplate and CompanyDocument
 * tables in the print schema, and removes both columns again when the migration is rolled back.
 */
#nullable disable

using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260920124845_TemplateBlocks")]
    public partial class TemplateBlocks : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is nullable and has no default, existing PrintTemplate rows get
            // NULL, so the column can be added to a table that already holds data.
            migrationBuilder.AddColumn<string>(
                name: "Blocks",
                schema: "print",
                table: "PrintTemplate",
                type: "nvarchar(max)",
                nullable: true);

            // CompanyDocument gets the same column definition as PrintTemplate.
            migrationBuilder.AddColumn<string>(
                name: "Blocks",
                schema: "print",
                table: "CompanyDocument",
                type: "nvarchar(max)",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any Blocks content stored in PrintTemplate, so rolling
            // back loses that data.
            migrationBuilder.DropColumn(
                name: "Blocks",
                schema: "print",
                table: "PrintTemplate");

            // The two drops touch separate tables and do not depend on each other, so their order
            // does not matter.
            migrationBuilder.DropColumn(
                name: "Blocks",
                schema: "print",
                table: "CompanyDocument");
        }
    }
}
