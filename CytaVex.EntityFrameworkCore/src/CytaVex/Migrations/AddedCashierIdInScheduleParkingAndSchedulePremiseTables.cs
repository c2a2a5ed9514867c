/*
 * Adds a nullable CashierId column of type uniqueidentifier to both clients.SchedulePremise and
 * clients.ScheduleParking when applied, and drops both columns again when rolled back.
 */
#nullable disable
using System;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20250422064352_AddedCashierIdInScheduleParkingAndSchedulePremiseTables")]
    public partial class AddedCashierIdInScheduleParkingAndSchedulePremiseTables : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so rows already in the table get null and no default value is needed.
            migrationBuilder.AddColumn<Guid>(
                name: "CashierId",
                schema: "clients",
                table: "SchedulePremise",
                type: "uniqueidentifier",
                nullable: true);
            // Same definition as the SchedulePremise column, so both schedule tables store the
            // cashier id in the same form.
            migrationBuilder.AddColumn<Guid>(
                name: "CashierId",
                schema: "clients",
                table: "ScheduleParking",
                type: "uniqueidentifier",
                nullable: true);
        }
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column deletes any cashier ids stored in it, and a rollback cannot
            // bring them back.
            migrationBuilder.DropColumn(
                name: "CashierId",
                schema: "clients",
                table: "SchedulePremise");
            // Undoes the second AddColumn in Up; the order of the two drops does not matter
            // because Up adds no key or index on either column.
            migrationBuilder.DropColumn(
                name: "CashierId",
                schema: "clients",
                table: "ScheduleParking");
        }
    }
}
