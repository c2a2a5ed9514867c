/*
 * Undoes this migration by dropping the UnitBuyers table, then the LegalName, LegalRepresentative
 * and PartyType columns of clients.Client.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class CoBuyersAndPartyType : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // With no schema given, this table is dropped from the default schema.
            migrationBuilder.DropTable(
                name: "UnitBuyers");

            // Dropping columns discards the data stored in them.
            migrationBuilder.DropColumn(
                name: "LegalName",
                table: "Client",
                schema: "clients");

            migrationBuilder.DropColumn(
                name: "LegalRepresentative",
                table: "Client",
                schema: "clients");

            migrationBuilder.DropColumn(
                name: "PartyType",
                table: "Client",
                schema: "clients");
        }
    }
}
