/*
 * Reverts the CRM schema change on SQL Server: it removes the ClientInteractions table, two
 * indexes on Client and eight Client columns, then restores a plain index on CompanyId. The
 * builder runs the operations in the order they are added, so the index drops must come before the
 * column drops.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.SqlServer.Metadata;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class AddCrmInteractionsAndLeadFields : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping this table discards every stored interaction row, so rolling back loses
            // that data.
            migrationBuilder.DropTable(
                name: "ClientInteractions",
                schema: "clients");

            // The indexes are dropped before any column, because SQL Server refuses to drop a
            // column that an index still references.
            migrationBuilder.DropIndex(
                name: "IX_Client_CompanyId_NextFollowUpDate",
                table: "Client",
                schema: "clients");

            migrationBuilder.DropIndex(
                name: "IX_Client_CompanyId_Status",
                table: "Client",
                schema: "clients");

            // Values in these eight columns are lost permanently when the migration is reverted.
            migrationBuilder.DropColumn(
                name: "AssignedToUserId",
                table: "Client",
                schema: "clients");

            migrationBuilder.DropColumn(
                name: "BudgetMax",
                table: "Client",
                schema: "clients");

            migrationBuilder.DropColumn(
                name: "BudgetMin",
                table: "Client",
                schema: "clients");

            migrationBuilder.DropColumn(
                name: "LastInteractionAt",
                table: "Client",
                schema: "clients");

            migrationBuilder.DropColumn(
                name: "NextFollowUpDate",
                table: "Client",
                schema: "clients");

            migrationBuilder.DropColumn(
                name: "Requirements",
                table: "Client",
                schema: "clients");

            migrationBuilder.DropColumn(
                name: "Source",
                table: "Client",
                schema: "clients");

            migrationBuilder.DropColumn(
                name: "Status",
                table: "Client",
                schema: "clients");

            // This runs last so that the Client table again has a single-column index on CompanyId
            // in the clients schema.
            migrationBuilder.CreateIndex(
                name: "IX_Client_CompanyId",
                table: "Client",
                column: "CompanyId",
                schema: "clients");
        }
    }
}
