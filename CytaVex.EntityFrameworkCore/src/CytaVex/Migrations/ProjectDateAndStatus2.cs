/*
 * EF Core migration that switches projects.Projects.ProjectDate from SQL date to datetime2 on Up,
 * and back on Down, non-nullable both ways.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CytaVex.EntityFrameworkCore;

namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20241212115204_ProjectDateAndStatus2")]
    /// <inheritdoc />
    public partial class ProjectDateAndStatus2 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Converting date to datetime2 keeps each stored day, with the time at midnight.
            migrationBuilder.AlterColumn<System.DateTime>(
                name: "ProjectDate",
                table: "Projects",
                type: "datetime2",
                schema: "projects",
                nullable: false,
                oldClrType: typeof(System.DateOnly),
                oldType: "date");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Narrowing back to date drops any time of day saved while the column was datetime2.
            migrationBuilder.AlterColumn<System.DateOnly>(
                name: "ProjectDate",
                table: "Projects",
                type: "date",
                schema: "projects",
                nullable: false,
                oldClrType: typeof(System.DateTime),
                oldType: "datetime2");
        }
    }
}
