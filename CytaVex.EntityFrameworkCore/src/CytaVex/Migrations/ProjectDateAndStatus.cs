/*
 * Adds two required columns, a status integer and a project date, to the projects.Projects table,
 * and Down drops the same two columns to undo it.
 */
using System;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20241212071603_ProjectDateAndStatus")]
    public partial class ProjectDateAndStatus : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so existing rows are filled with 0 when it is added.
            migrationBuilder.AddColumn<int>(
                name: "CurrentProjectStatus",
                table: "Projects",
                type: "int",
                schema: "projects",
                nullable: false,
                defaultValue: 0);

            // Existing rows get DateOnly 1/1/1, the smallest DateOnly, stored in a SQL date
            // column.
            migrationBuilder.AddColumn<DateOnly>(
                name: "ProjectDate",
                table: "Projects",
                type: "date",
                schema: "projects",
                nullable: false,
                defaultValue: new DateOnly(1, 1, 1));
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards their stored values; the names and schema must match
            // those in Up.
            migrationBuilder.DropColumn(
                name: "CurrentProjectStatus",
                table: "Projects",
                schema: "projects");

            migrationBuilder.DropColumn(
                name: "ProjectDate",
                table: "Projects",
                schema: "projects");
        }
    }
}
