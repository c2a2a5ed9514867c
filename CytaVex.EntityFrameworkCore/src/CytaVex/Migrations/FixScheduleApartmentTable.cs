/*
 * Reshapes the clients.ScheduleApartment table. Up drops three payment columns, then indexes
 * CashierId and links it to cashiers.Cashier. Down undoes those steps in reverse order. Re-added
 * columns come back empty, because dropping them discarded their data.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20250501122025_FixScheduleApartmentTable")]
    public partial class FixScheduleApartmentTable : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping a column deletes its stored values, so a later Down cannot restore the
            // earlier contents.
            migrationBuilder.DropColumn(
                name: "Amount",
                table: "ScheduleApartment",
                schema: "clients");

            migrationBuilder.DropColumn(
                name: "ChequeReference",
                table: "ScheduleApartment",
                schema: "clients");

            migrationBuilder.DropColumn(
                name: "PaymentDate",
                table: "ScheduleApartment",
                schema: "clients");

            // The index is created before the foreign key on the same column, so lookups and key
            // checks by CashierId can use it.
            migrationBuilder.CreateIndex(
                name: "IX_ScheduleApartment_CashierId",
                schema: "clients",
                table: "ScheduleApartment",
                column: "CashierId");

            // Every existing non-null CashierId must match a Cashier Id, or adding the key fails.
            // With NoAction, the database rejects deleting a referenced Cashier rather than
            // cascading.
            migrationBuilder.AddForeignKey(
                name: "FK_ScheduleApartment_Cashier_CashierId",
                schema: "clients",
                table: "ScheduleApartment",
                column: "CashierId",
                principalSchema: "cashiers",
                principalTable: "Cashier",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The key is dropped first because it was added last in Up.
            migrationBuilder.DropForeignKey(
                name: "FK_ScheduleApartment_Cashier_CashierId",
                schema: "clients",
                table: "ScheduleApartment");

            migrationBuilder.DropIndex(
                name: "IX_ScheduleApartment_CashierId",
                schema: "clients",
                table: "ScheduleApartment");

            // The column is non-nullable, so existing rows get the default 0.
            migrationBuilder.AddColumn<decimal>(
                name: "Amount",
                table: "ScheduleApartment",
                type: "decimal(18,2)",
                nullable: false,
                defaultValue: 0m,
                schema: "clients");

            migrationBuilder.AddColumn<string>(
                name: "ChequeReference",
                table: "ScheduleApartment",
                type: "nvarchar(max)",
                nullable: true,
                schema: "clients");

            // The column is non-nullable, so existing rows get DateTime's minimum value.
            migrationBuilder.AddColumn<DateTime>(
                name: "PaymentDate",
                table: "ScheduleApartment",
                type: "datetime2",
                nullable: false,
                defaultValue: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                schema: "clients");
        }
    }
}
