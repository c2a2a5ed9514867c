/*
 * Rolls this schema change back by deleting the SupplierDuePayments table and the PaidAmount
 * column of SupplierPaymentDues in the purchases schema.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class AddSupplierDuePayments : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table discards all its rows on rollback.
            migrationBuilder.DropTable(
                name: "SupplierDuePayments",
                schema: "purchases");

            // Any stored paid amounts are lost with the column.
            migrationBuilder.DropColumn(
                name: "PaidAmount",
                schema: "purchases",
                table: "SupplierPaymentDues");
        }
    }
}
