/*
 * Replaces the client's free-text profession with a foreign key to the Professions table, as an EF
 * Core migration for PlatformDbContext. Up drops the text column, moves Professions into the
 * clients schema, and then adds an indexed, nullable ProfessionId column that references it. Down
 * undoes these steps in reverse order, dropping the key before its index and column.
 */
using System;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20241205052826_AddProfessionRelationShipInClientTable")]
    public partial class AddProfessionRelationShipInClientTable : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "Profession",
                table: "Client",
                schema: "clients");

            migrationBuilder.RenameTable(
                name: "Professions",
                schema: "professions",
                newName: "Professions",
                newSchema: "clients");

            // The column is nullable so that existing client rows, which have no profession link
            // yet, can take it without a default value.
            migrationBuilder.AddColumn<Guid>(
                name: "ProfessionId",
                table: "Client",
                type: "uniqueidentifier",
                nullable: true,
                schema: "clients");

            migrationBuilder.CreateIndex(
                name: "IX_Client_ProfessionId",
                table: "Client",
                column: "ProfessionId",
                schema: "clients");

            // With SetNull, deleting a profession clears ProfessionId on its clients instead of
            // blocking the delete or removing the clients, which relies on the column being
            // nullable.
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

        protected override void Down(MigrationBuilder migrationBuilder)
        {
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

            // This creates the professions schema if it is absent, so the rename below has a
            // target schema.
            migrationBuilder.EnsureSchema(
                name: "professions");

            migrationBuilder.RenameTable(
                name: "Professions",
                schema: "clients",
                newName: "Professions",
                newSchema: "professions");

            // The text column comes back as nullable, so every existing row gets null rather than
            // its earlier text.
            migrationBuilder.AddColumn<string>(
                name: "Profession",
                table: "Client",
                type: "nvarchar(max)",
                nullable: true,
                schema: "clients");
        }
    }
}
