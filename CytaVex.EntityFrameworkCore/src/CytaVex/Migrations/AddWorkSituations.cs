/*
 * Reverts a purchases-schema change by dropping the SupplierPaymentDues and WorkSituations tables
 * and removing the FinalAcceptanceDate and GuaranteeMonths columns from PurchaseOrders.
 */
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class AddWorkSituations : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "SupplierPaymentDues",
                schema: "purchases");

            migrationBuilder.DropTable(
                name: "WorkSituations",
                schema: "purchases");

            // The column drops run after the table drops, and any values stored in these
            // PurchaseOrders columns are lost with them.
            migrationBuilder.DropColumn(
                name: "FinalAcceptanceDate",
                table: "PurchaseOrders",
                schema: "purchases");

            migrationBuilder.DropColumn(
                name: "GuaranteeMonths",
                table: "PurchaseOrders",
                schema: "purchases");
        }
    }
}
