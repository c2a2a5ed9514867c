/*
 * Entity Framework Core migration that adds a nullable integer ModuleType column to the
 * print.PrintTemplate table in Up and removes it in Down.
 */
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;

#nullable disable

namespace CytaVex.Migrations
{
    [DbContext(typeof(CytaVex.EntityFrameworkCore.PlatformDbContext))]
    [Migration("20250917083311_AddModuleTypeColumnInPrintTemplateTable")]
    public partial class AddModuleTypeColumnInPrintTemplateTable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is nullable and has no default, rows that already exist get null
            // here rather than failing the schema change.
            migrationBuilder.AddColumn<int>(
                name: "ModuleType",
                table: "PrintTemplate",
                type: "int",
                schema: "print",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back deletes every ModuleType value stored since Up ran.
            migrationBuilder.DropColumn(
                name: "ModuleType",
                table: "PrintTemplate",
                schema: "print");
        }
    }
}
