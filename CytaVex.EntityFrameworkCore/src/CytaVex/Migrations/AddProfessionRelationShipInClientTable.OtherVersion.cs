/*
 * An EF Core migration that links clients to professions: Up adds a foreign key from
 * Clients.ProfessionFk to ClientProfessions.ID, both in the Clients schema, and Down drops that
 * key by name.
 */
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class AddProfessionRelationShipInClientTable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {

            // The ProfessionFk column must already exist, and every non-null value in it must
            // match an existing ID, or adding the constraint fails.
            migrationBuilder.AddForeignKey(
                name: "FK_Clients_ClientProfessions_ProfessionFk",
                schema: "Clients",
                table: "Clients",
                column: "ProfessionFk",
        principalTable: "ClientProfessions",
                principalSchema: "Clients",
                principalColumn: "ID");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The name must match the one used in Up. Only the constraint is removed, and the
            // ProfessionFk column is kept.
            migrationBuilder.DropForeignKey(
                name: "FK_Clients_ClientProfessions_ProfessionFk",
                schema: "Clients",
                table: "Clients");

        }
    }
}
