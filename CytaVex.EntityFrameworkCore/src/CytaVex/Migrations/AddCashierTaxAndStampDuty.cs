/*
 * Adds tax and stamp-duty columns to two tenant tables in the Cashier schema, and Down reverses
 * it. Up adds four columns to CashMovementTenants, each prefixed CashMovement_, and the same four
 * without the prefix to CashMovementRequestTenants. Down drops all eight by the same names and
 * tables, so any column added or renamed in Up must be changed in Down as well. The column types
 * are SQL Server types: bit, decimal, uniqueidentifier and nvarchar.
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
    [Migration("20260808150310_AddCashierTaxAndStampDuty")]
    public partial class AddCashierTaxAndStampDuty : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // All four columns on this table are nullable with no default, so rows that already
            // exist read null in each of them until they are written.
            migrationBuilder.AddColumn<bool>(
                name: "CashMovement_HasStampDuty",
                schema: "Cashier",
                table: "CashMovementTenants",
                type: "bit",
                nullable: true);

            // decimal(18,2) holds up to 16 digits before the point and 2 after, so an amount such
            // as 1234.5 is stored as 1234.50.
            migrationBuilder.AddColumn<decimal>(
                name: "CashMovement_StampDuty",
                schema: "Cashier",
                table: "CashMovementTenants",
                type: "decimal(18,2)",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "CashMovement_TaxId",
                schema: "Cashier",
                table: "CashMovementTenants",
                type: "uniqueidentifier",
                nullable: true);

            // The rate is held as text of at most 50 characters rather than as a numeric type, and
            // longer values do not fit the column.
            migrationBuilder.AddColumn<string>(
                name: "CashMovement_TaxRate",
                schema: "Cashier",
                table: "CashMovementTenants",
                type: "nvarchar(50)",
                maxLength: 50,
                nullable: true);

            // Unlike its counterpart on CashMovementTenants, this flag is required. A non-null
            // column added to a table that already has rows needs a value for them, and the
            // default of false supplies it.
            migrationBuilder.AddColumn<bool>(
                name: "HasStampDuty",
                schema: "Cashier",
                table: "CashMovementRequestTenants",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<decimal>(
                name: "StampDuty",
                schema: "Cashier",
                table: "CashMovementRequestTenants",
                type: "decimal(18,2)",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "TaxId",
                schema: "Cashier",
                table: "CashMovementRequestTenants",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "TaxRate",
                schema: "Cashier",
                table: "CashMovementRequestTenants",
                type: "nvarchar(50)",
                maxLength: 50,
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Drops the columns that Up added, so any tax or stamp-duty values stored in them are
            // lost when the migration is rolled back.
            migrationBuilder.DropColumn(
                name: "CashMovement_HasStampDuty",
                schema: "Cashier",
                table: "CashMovementTenants");

            migrationBuilder.DropColumn(
                name: "CashMovement_StampDuty",
                schema: "Cashier",
                table: "CashMovementTenants");

            migrationBuilder.DropColumn(
                name: "CashMovement_TaxId",
                schema: "Cashier",
                table: "CashMovementTenants");

            migrationBuilder.DropColumn(
                name: "CashMovement_TaxRate",
                schema: "Cashier",
                table: "CashMovementTenants");

            migrationBuilder.DropColumn(
                name: "HasStampDuty",
                schema: "Cashier",
                table: "CashMovementRequestTenants");

            migrationBuilder.DropColumn(
                name: "StampDuty",
                schema: "Cashier",
                table: "CashMovementRequestTenants");

            migrationBuilder.DropColumn(
                name: "TaxId",
                schema: "Cashier",
                table: "CashMovementRequestTenants");

            migrationBuilder.DropColumn(
                name: "TaxRate",
                schema: "Cashier",
                table: "CashMovementRequestTenants");
        }
    }
}
