/*
 * Reverses a sourcing schema change by dropping six tables, then removing an index and the
 * FrameworkContractId column from purchases.PurchaseOrders.
 */
#nullable disable
namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class Sourcing : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <inheritdoc />
        protected override void Down(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            // The tables are dropped one at a time in this order, with line, offer-line and
            // evaluation tables going before PriceRequestOffers and PriceRequests.
            migrationBuilder.DropTable(name: "FrameworkContracts");
            migrationBuilder.DropTable(name: "PriceRequestLines");
            migrationBuilder.DropTable(name: "PriceRequestOfferLines");
            migrationBuilder.DropTable(name: "SupplierEvaluations");
            migrationBuilder.DropTable(name: "PriceRequestOffers");
            migrationBuilder.DropTable(name: "PriceRequests");

            migrationBuilder.DropIndex(
                name: "IX_PurchaseOrders_CompanyId_FrameworkContractId",
                table: "PurchaseOrders",
                schema: "purchases");

            // This runs after the index drop, so the column is removed last.
            migrationBuilder.DropColumn(
                name: "FrameworkContractId",
                table: "PurchaseOrders",
                schema: "purchases");
        }
    }
}
