/*
 * Undoes this migration by dropping two tables from the financing schema, first
 * CreditDisbursementLines and then CreditTranches, so both are gone once Down finishes.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class CreditTranches : Migration
    {
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "CreditDisbursementLines",
                schema: "financing");

            migrationBuilder.DropTable(
                name: "CreditTranches",
                schema: "financing");
        }
    }
}
