/*
 * EF Core migration that adds a nullable ReferencePriceByM2 decimal column to projects.Projects in
 * Up and removes it in Down.
 */
using cytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace cytaVex.Migrations
{
    /// <inheritdoc />
    public partial class ReferencePrice : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Being nullable, existing rows get NULL, so no default value is needed; decimal(18,2)
            // allows two fractional digits.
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
            // Rolling back loses any values stored in this column.
            migrationBuilder.DropColumn(
                name: "ReferencePriceByM2",
                table: "Projects",
                schema: "projects");
        }
    }
}
