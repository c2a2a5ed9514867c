/*
 * Reverses the migration by dropping the purchase order line table and then the purchase order
 * table, both in the purchases schema.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class AddPurchaseOrders : Migration
    {

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The line table goes first, so any of its references to the order table are removed
            // before that table is dropped.
            migrationBuilder.DropTable(
                name: "PurchaseOrderLines",
                schema: "purchases");

            migrationBuilder.DropTable(
                name: "PurchaseOrders",
                schema: "purchases");
        }
    }
}
