/*
 * Switches the non-nullable ProjectDate column of projects.Projects between a date-only and a
 * date-and-time type. Up moves it to datetime2 and DateTime, and Down restores date and DateOnly.
 */
using System;
using cytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace cytaVex.Migrations;

/// <inheritdoc />
public partial class ProjectDateAndStatus2 : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Existing date values become datetime2 values at midnight.
        migrationBuilder.AlterColumn<DateTime>(
            name: "ProjectDate",
            table: "Projects",
            type: "datetime2",
            schema: "projects",
            nullable: false,
            oldClrType: typeof(DateOnly),
            oldType: "date");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Reverting to date drops any time-of-day part stored since Up ran.
        migrationBuilder.AlterColumn<DateOnly>(
            name: "ProjectDate",
            table: "Projects",
            type: "date",
            schema: "projects",
            nullable: false,
            oldClrType: typeof(DateTime),
            oldType: "datetime2");
    }
}
