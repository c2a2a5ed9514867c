/*
 * Reverts the cheque-deposit schema change by removing the Cashier-to-ChequeDeposits link and the
 * ChequeDeposits table in the cashiers schema.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class ChequeDeposits : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the foreign key first lets the referenced ChequeDeposits table be dropped
            // without a constraint violation.
            migrationBuilder.DropForeignKey(
                name: "FK_Cashier_ChequeDeposits_ChequeDepositId",
                table: "Cashier",
                schema: "cashiers");

            migrationBuilder.DropTable(
                name: "ChequeDeposits",
                schema: "cashiers");

            // The index covers ChequeDepositId, so it goes before the column it indexes.
            migrationBuilder.DropIndex(
                name: "IX_Cashier_ChequeDepositId",
                table: "Cashier",
                schema: "cashiers");

            migrationBuilder.DropColumn(
                name: "ChequeDepositId",
                table: "Cashier",
                schema: "cashiers");
        }
    }
}
