/*
 * Undoes the invoice reconciliation schema change by removing the InvoiceSituations table, an
 * index on acc.Invoices, one column from purchases.WorkSituations and three columns from
 * acc.Invoices.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class AddInvoiceReconciliation : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table deletes every row it holds, so rolling back loses that data.
            migrationBuilder.DropTable(
                name: "InvoiceSituations",
                schema: "purchases");

            // The index is dropped before the column drops below, so none of those drops runs
            // while the index still exists.
            migrationBuilder.DropIndex(
                name: "IX_Invoices_CompanyId_PurchaseOrderId",
                schema: "acc",
                table: "Invoices");

            // Dropping a column discards the values stored in it.
            migrationBuilder.DropColumn(
                name: "InvoicedByBillsAmount",
                schema: "purchases",
                table: "WorkSituations");

            migrationBuilder.DropColumn(
                name: "OffMarket",
                schema: "acc",
                table: "Invoices");

            migrationBuilder.DropColumn(
                name: "OffMarketReason",
                schema: "acc",
                table: "Invoices");

            migrationBuilder.DropColumn(
                name: "PurchaseOrderId",
                schema: "acc",
                table: "Invoices");
        }
    }
}
