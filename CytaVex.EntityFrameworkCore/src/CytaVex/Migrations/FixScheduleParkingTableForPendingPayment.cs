/*
 * Adds three nullable pending-payment columns (amount, date, reference) to the ScheduleParking
 * table in the clients schema, and drops them again on rollback. Up and Down mirror each other
 * column for column, so applying and then reverting leaves the table shape as it was.
 */
using System;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20250502115751_FixScheduleParkingTableForPendingPayment")]
    public partial class FixScheduleParkingTableForPendingPayment : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every new column is nullable, so existing rows simply hold NULL and need no default
            // value; decimal(18,2) allows up to 16 integer digits plus two fractional digits.
            migrationBuilder.AddColumn<decimal>(
                name: "PendingAmount",
                schema: "clients",
                table: "ScheduleParking",
                type: "decimal(18,2)",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "PendingPaymentDate",
                schema: "clients",
                table: "ScheduleParking",
                type: "datetime2",
                nullable: true);

            // nvarchar(max) places no fixed length limit on the reference text.
            migrationBuilder.AddColumn<string>(
                name: "PendingReference",
                schema: "clients",
                table: "ScheduleParking",
                type: "nvarchar(max)",
                nullable: true);
        }

        /// <summary>
        /// Dropping these columns discards any pending amount, date or reference already stored,
        /// since nothing copies the values elsewhere first.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "PendingAmount",
                schema: "clients",
                table: "ScheduleParking");

            migrationBuilder.DropColumn(
                name: "PendingPaymentDate",
                schema: "clients",
                table: "ScheduleParking");

            migrationBuilder.DropColumn(
                name: "PendingReference",
                schema: "clients",
                table: "ScheduleParking");
        }
    }
}
