/*
 * Adds two required integer count columns to the ProjectStats table in the projectStats schema,
 * and drops both on rollback, so Up and Down must stay mirror images.
 */
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260919085838_AvailableLotCountsOnProjectStats")]
    public partial class AvailableLotCountsOnProjectStats : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The default of 0 lets existing rows meet the non-null constraint when the column is
            // added.
            migrationBuilder.AddColumn<int>(
                name: "AvailableParkingCount",
                schema: "projectStats",
                table: "ProjectStats",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Existing rows also start at 0 here.
            migrationBuilder.AddColumn<int>(
                name: "AvailablePremiseCount",
                schema: "projectStats",
                table: "ProjectStats",
                type: "int",
                nullable: false,
                defaultValue: 0);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any stored counts, and reapplying Up brings them back
            // as 0.
            migrationBuilder.DropColumn(
                name: "AvailableParkingCount",
                schema: "projectStats",
                table: "ProjectStats");

            // Name, schema and table must match Up exactly, or the rollback targets a column that
            // doesn't exist.
            migrationBuilder.DropColumn(
                name: "AvailablePremiseCount",
                schema: "projectStats",
                table: "ProjectStats");
        }
    }
}
