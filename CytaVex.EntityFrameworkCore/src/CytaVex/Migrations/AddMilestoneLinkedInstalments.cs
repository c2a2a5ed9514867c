/*
 * Applies and reverts an Entity Framework Core schema change on the clients.ScheduleApartment
 * table for the PlatformDbContext model. Up adds an optional MilestoneId column, a required
 * PaymentTermDays column and a filtered index on MilestoneId, and Down removes them in reverse
 * order.
 */
using System;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260814132058_AddMilestoneLinkedInstalments")]
    public partial class AddMilestoneLinkedInstalments : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows simply get NULL and need no backfill.
            migrationBuilder.AddColumn<Guid>(
                name: "MilestoneId",
                schema: "clients",
                table: "ScheduleApartment",
                type: "uniqueidentifier",
                nullable: true);

            // A non-null column added to a populated table needs a default, so every existing row
            // receives 15.
            migrationBuilder.AddColumn<int>(
                name: "PaymentTermDays",
                schema: "clients",
                table: "ScheduleApartment",
                type: "int",
                nullable: false,
                defaultValue: 15);

            // The SQL Server filter leaves rows without a MilestoneId out of the index; the index
            // is not unique.
            migrationBuilder.CreateIndex(
                name: "IX_ScheduleApartment_MilestoneId",
                schema: "clients",
                table: "ScheduleApartment",
                column: "MilestoneId",
                filter: "[MilestoneId] IS NOT NULL");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index must go before its column, because SQL Server refuses to drop a column
            // that an index still references.
            migrationBuilder.DropIndex(
                name: "IX_ScheduleApartment_MilestoneId",
                schema: "clients",
                table: "ScheduleApartment");

            migrationBuilder.DropColumn(
                name: "MilestoneId",
                schema: "clients",
                table: "ScheduleApartment");

            // Stored values are lost, so re-applying Up resets every row to 15.
            migrationBuilder.DropColumn(
                name: "PaymentTermDays",
                schema: "clients",
                table: "ScheduleApartment");
        }
    }
}
