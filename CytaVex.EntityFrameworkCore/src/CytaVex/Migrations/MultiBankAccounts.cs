/*
 * Undoes a schema change by dropping the treasury tables BankAccounts and InternalTransfers, then
 * the named index and the BankAccountId column on cashiers.Cashier.
 */
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations;

public partial class MultiBankAccounts : Migration
{
    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropTable(
            name: "BankAccounts",
            schema: "treasury");

        // Each drop is addressed by name plus schema, so both must match the existing objects.
        migrationBuilder.DropTable(
            name: "InternalTransfers",
            schema: "treasury");

        migrationBuilder.DropIndex(
            name: "IX_Cashier_CompanyId_BankAccountId",
            schema: "cashiers",
            table: "Cashier");

        // Runs after the index drop above.
        migrationBuilder.DropColumn(
            name: "BankAccountId",
            schema: "cashiers",
            table: "Cashier");
    }
}
