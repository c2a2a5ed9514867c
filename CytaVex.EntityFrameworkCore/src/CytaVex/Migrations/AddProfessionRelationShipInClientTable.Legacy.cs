/*
 * EF Core migration that replaces the free-text Profession column on clients.Client with a
 * nullable ProfessionId foreign key to Professions, and moves that table from the professions
 * schema into clients. Up drops the text column, moves the table, then adds the column, its index
 * and the key, and Down undoes these steps in reverse order.
 */
using System;
using cytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace cytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(cytaVexDbContext))]
    [Migration("20241205052826_AddProfessionRelationShipInClientTable")]
    public partial class AddProfessionRelationShipInClientTable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing text values are discarded here, not copied into ProfessionId.
            migrationBuilder.DropColumn(
                name: "Profession",
                table: "Client",
                schema: "clients");

            // The table keeps its name and only its schema changes; this must happen before the
            // foreign key is added, because the key points at clients.Professions.
            migrationBuilder.RenameTable(
                name: "Professions",
                schema: "professions",
                newName: "Professions",
                newSchema: "clients");

            // Nullable with no default, so every existing client row starts with a null
            // ProfessionId.
            migrationBuilder.AddColumn<Guid>(
                name: "ProfessionId",
                table: "Client",
                type: "uniqueidentifier",
                nullable: true,
                defaultValue: null,
                schema: "clients");

            migrationBuilder.CreateIndex(
                name: "IX_Client_ProfessionId",
                table: "Client",
                column: "ProfessionId",
                schema: "clients");

            // SetNull means deleting a profession clears ProfessionId on its clients instead of
            // deleting them.
            migrationBuilder.AddForeignKey(
                name: "FK_Client_Professions_ProfessionId",
                table: "Client",
                column: "ProfessionId",
                principalTable: "Professions",
                schema: "clients",
                principalSchema: "clients",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The key and index depend on ProfessionId, so they are dropped before the column.
            migrationBuilder.DropForeignKey(
                name: "FK_Client_Professions_ProfessionId",
                table: "Client",
                schema: "clients");

            migrationBuilder.DropIndex(
                name: "IX_Client_ProfessionId",
                table: "Client",
                schema: "clients");

            migrationBuilder.DropColumn(
                name: "ProfessionId",
                table: "Client",
                schema: "clients");

            // Creates the professions schema if it is missing, before the table is moved back into
            // it.
            migrationBuilder.EnsureSchema(
                name: "professions");

            migrationBuilder.RenameTable(
                name: "Professions",
                schema: "clients",
                newName: "Professions",
                newSchema: "professions");

            // The restored column comes back empty for every row.
            migrationBuilder.AddColumn<string>(
                name: "Profession",
                table: "Client",
                type: "nvarchar(max)",
                nullable: true,
                defaultValue: null,
                schema: "clients");
        }
    }
}
