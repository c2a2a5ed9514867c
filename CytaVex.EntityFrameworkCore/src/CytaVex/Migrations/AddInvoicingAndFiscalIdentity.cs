/*
 * Rolls this migration back by removing the invoicing tables from the acc schema and then deleting
 * the added fiscal, reversal and invoice-link columns from journal entries, companies, clients and
 * cashiers. Each call becomes one drop statement, run in the order written.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class AddInvoicingAndFiscalIdentity : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "InvoiceLines",
                schema: "acc");

            migrationBuilder.DropTable(
                name: "Invoices",
                schema: "acc");

            // No schema is passed for JournalEntries or Companies, so these drops target the
            // model's default schema rather than acc.
            migrationBuilder.DropColumn(
                name: "IsReversed",
                table: "JournalEntries");

            migrationBuilder.DropColumn(
                name: "ReversalOfEntryId",
                table: "JournalEntries");

            migrationBuilder.DropColumn(
                name: "ArticleImposition",
                table: "Companies");

            migrationBuilder.DropColumn(
                name: "BankAccount",
                table: "Companies");

            migrationBuilder.DropColumn(
                name: "Nif",
                table: "Companies");

            migrationBuilder.DropColumn(
                name: "Nis",
                table: "Companies");

            migrationBuilder.DropColumn(
                name: "RegistreCommerce",
                table: "Companies");

            migrationBuilder.DropColumn(
                name: "VatOnCollection",
                table: "Companies");

            // Client sits in the clients schema; without the schema argument the drop would look
            // for the table in the default schema.
            migrationBuilder.DropColumn(
                name: "Nif",
                table: "Client",
                schema: "clients");

            migrationBuilder.DropColumn(
                name: "Nis",
                table: "Client",
                schema: "clients");

            migrationBuilder.DropColumn(
                name: "RegistreCommerce",
                table: "Client",
                schema: "clients");

            // Any data held in these columns and tables is lost on rollback.
            migrationBuilder.DropColumn(
                name: "InvoiceId",
                table: "Cashier",
                schema: "cashiers");
        }
    }
}
