/*
 * Rolls the schema back by dropping the rentals ledger table and the Listings management-mode
 * column.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class OwnerLedger : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table discards every ledger row stored in it.
            migrationBuilder.DropTable(
                name: "OwnerLedgerEntries",
                schema: "rentals");

            // Each listing row loses its stored management-mode value.
            migrationBuilder.DropColumn(
                name: "ManagementMode",
                table: "Listings",
                schema: "listings");
        }
    }
}
