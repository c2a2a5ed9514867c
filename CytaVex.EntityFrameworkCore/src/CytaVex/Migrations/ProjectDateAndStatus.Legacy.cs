/*
 * An Entity Framework Core migration that changes the database schema for projects and activities.
 * Up removes the Type column from AppActivities, renames the Type column of AppProjects to Status,
 * and adds six nullable datetime2 date columns to AppProjects. Down undoes these steps in reverse
 * order. Values dropped from AppActivities.Type are not brought back by Down.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace cytaVex.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContextAttribute(typeof(cytaVex.EntityFrameworkCore.cytaVexDbContext))]
    [Microsoft.EntityFrameworkCore.Migrations.MigrationAttribute("20241212071603_ProjectDateAndStatus")]
    public partial class ProjectDateAndStatus : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every value stored in it, and Down can only re-add an
            // empty column.
            migrationBuilder.DropColumn(
                name: "Type",
                table: "AppActivities");

            // Renaming instead of dropping and re-adding keeps each project's stored value, so
            // Status starts out holding exactly what Type held.
            migrationBuilder.RenameColumn(
                name: "Type",
                table: "AppProjects",
                newName: "Status");

            // These date columns are nullable, so existing project rows need no default and hold
            // NULL until a date is set.
            migrationBuilder.AddColumn<DateTime>(
                name: "DateBid",
                table: "AppProjects",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "DateKK_Limit",
                table: "AppProjects",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "DateRoof",
                table: "AppProjects",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "DateStart",
                table: "AppProjects",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "DateTakeOverBuilding",
                table: "AppProjects",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "DateTakeOverPlannings",
                table: "AppProjects",
                type: "datetime2",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The added columns are dropped first, so Up's later steps are undone before its
            // earlier ones.
            migrationBuilder.DropColumn(
                name: "DateBid",
                table: "AppProjects");

            migrationBuilder.DropColumn(
                name: "DateKK_Limit",
                table: "AppProjects");

            migrationBuilder.DropColumn(
                name: "DateRoof",
                table: "AppProjects");

            migrationBuilder.DropColumn(
                name: "DateStart",
                table: "AppProjects");

            migrationBuilder.DropColumn(
                name: "DateTakeOverBuilding",
                table: "AppProjects");

            migrationBuilder.DropColumn(
                name: "DateTakeOverPlannings",
                table: "AppProjects");

            // Renaming back moves whatever Status holds at rollback time into Type, including any
            // changes made after Up ran.
            migrationBuilder.RenameColumn(
                name: "Status",
                table: "AppProjects",
                newName: "Type");

            // The column comes back as a non-null int, so every existing activity row gets 0
            // instead of the value it had before Up ran.
            migrationBuilder.AddColumn<int>(
                name: "Type",
                table: "AppActivities",
                type: "int",
                nullable: false,
                defaultValue: 0);
        }
    }
}
