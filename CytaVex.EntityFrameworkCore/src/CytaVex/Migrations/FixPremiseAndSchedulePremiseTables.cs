/*
 * Reshapes two tables in a migration that EF Core applies to the database behind
 * PlatformDbContext. Up removes five payment-related columns from clients.SchedulePremise and
 * projects.Premises. It then gives SchedulePremise.CashierId a unique filtered index and a foreign
 * key to cashiers.Cashier. Down undoes these steps in reverse order, so the key is dropped before
 * the index and the columns come back last. Data in the dropped columns is lost on Up, and Down
 * recreates only empty columns.
 */
using System;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20250501140852_FixPremiseAndSchedulePremiseTables")]
    public partial class FixPremiseAndSchedulePremiseTables : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "Amount",
                schema: "clients",
                table: "SchedulePremise");

            migrationBuilder.DropColumn(
                name: "PaymentDate",
                schema: "clients",
                table: "SchedulePremise");

            migrationBuilder.DropColumn(
                name: "Payments",
                schema: "projects",
                table: "Premises");

            migrationBuilder.DropColumn(
                name: "RestOfPayment",
                schema: "projects",
                table: "Premises");

            migrationBuilder.DropColumn(
                name: "TotalPaymentAmount",
                schema: "projects",
                table: "Premises");

            // The filter keeps rows with a NULL CashierId out of the index. Any number of
            // schedules may have no cashier, but each non-null cashier id can appear on at most
            // one SchedulePremise row. The bracketed filter text is SQL Server syntax.
            migrationBuilder.CreateIndex(
                name: "IX_SchedulePremise_CashierId",
                schema: "clients",
                table: "SchedulePremise",
                column: "CashierId",
                unique: true,
                filter: "[CashierId] IS NOT NULL");

            // With Cascade, deleting a Cashier row also deletes the SchedulePremise row that
            // references it.
            migrationBuilder.AddForeignKey(
                name: "FK_SchedulePremise_Cashier_CashierId",
                schema: "clients",
                table: "SchedulePremise",
                column: "CashierId",
                principalSchema: "cashiers",
                principalTable: "Cashier",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign key goes first, mirroring Up, where the index was created before the
            // key.
            migrationBuilder.DropForeignKey(
                name: "FK_SchedulePremise_Cashier_CashierId",
                schema: "clients",
                table: "SchedulePremise");

            migrationBuilder.DropIndex(
                name: "IX_SchedulePremise_CashierId",
                schema: "clients",
                table: "SchedulePremise");

            // A non-null column added to a table that may already hold rows needs a default, so
            // existing rows get 0 here.
            migrationBuilder.AddColumn<decimal>(
                name: "Amount",
                schema: "clients",
                table: "SchedulePremise",
                type: "decimal(18,2)",
                nullable: false,
                defaultValue: 0m);

            // Existing rows receive the same value as default(DateTime), not their former payment
            // dates.
            migrationBuilder.AddColumn<DateTime>(
                name: "PaymentDate",
                schema: "clients",
                table: "SchedulePremise",
                type: "datetime2",
                nullable: false,
                defaultValue: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            // Payments comes back nullable with no default, so existing rows hold NULL.
            migrationBuilder.AddColumn<decimal>(
                name: "Payments",
                schema: "projects",
                table: "Premises",
                type: "decimal(18,2)",
                nullable: true);

            migrationBuilder.AddColumn<decimal>(
                name: "RestOfPayment",
                schema: "projects",
                table: "Premises",
                type: "decimal(18,2)",
                nullable: false,
                defaultValue: 0m);

            migrationBuilder.AddColumn<decimal>(
                name: "TotalPaymentAmount",
                schema: "projects",
                table: "Premises",
                type: "decimal(18,2)",
                nullable: false,
                defaultValue: 0m);
        }
    }
}
