/*
 * Adds a nullable decimal column for a reference price per square metre to the Projects table in
 * the projects schema and removes it again on rollback. Down undoes exactly what Up does.
 */
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20250204122108_ReferencePrice")]
    public partial class ReferencePrice : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is nullable, existing rows need no default and read as null after
            // the upgrade. decimal(18,2) keeps two digits after the point.
            migrationBuilder.AddColumn<decimal>(
                name: "ReferencePriceByM2",
                table: "Projects",
                type: "decimal(18,2)",
                schema: "projects",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any values stored in it since the upgrade.
            migrationBuilder.DropColumn(
                name: "ReferencePriceByM2",
                table: "Projects",
                schema: "projects");
        }
    }
}
