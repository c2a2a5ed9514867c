/*
 * Rolls back the credit file migration by dropping four tables from the financing schema, so
 * reverting it removes those tables.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations;

public partial class CreditFiles : Migration
{
   
    /// <summary>
    /// Runs when this migration is reverted; each DropTable also discards every row in that table.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropTable(
            name: "BankDocumentTemplates",
            schema: "financing");

        migrationBuilder.DropTable(
            name: "CreditFileDocuments",
            schema: "financing");

        migrationBuilder.DropTable(
            name: "Banks",
            schema: "financing");

        migrationBuilder.DropTable(
            name: "CreditFiles",
            schema: "financing");
    }
}
