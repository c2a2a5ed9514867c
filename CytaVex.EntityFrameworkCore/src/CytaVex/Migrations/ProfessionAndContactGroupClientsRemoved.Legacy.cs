/*
 * Removes the Client table's links to groups and professions in an EF Core migration, and restores
 * them on rollback. Up drops the two foreign keys, then their indexes, then the GroupId and
 * ProfessionId columns. Down rebuilds them in reverse: columns first, then indexes, then foreign
 * keys.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using cytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

#nullable disable

namespace cytaVex.Migrations
{
    /// <summary>
    /// The migration id in this attribute sets where this step runs among the context's migrations.
    /// </summary>
    [DbContext(typeof(cytaVexDbContext))]
    [Migration("20241204084520_ProfessionAndContactGroupClientsRemoved")]
    public class ProfessionAndContactGroupClientsRemoved : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Foreign keys are dropped before the indexes and columns they depend on; a column
            // still referenced by a constraint cannot be dropped.
            migrationBuilder.DropForeignKey(
                name: "FK_Client_Groups_GroupId",
                table: "Client",
                schema: "clients");

            migrationBuilder.DropForeignKey(
                name: "FK_Client_Professions_ProfessionId",
                table: "Client",
                schema: "clients");

            migrationBuilder.DropIndex(
                name: "IX_Client_GroupId",
                table: "Client",
                schema: "clients");

            migrationBuilder.DropIndex(
                name: "IX_Client_ProfessionId",
                table: "Client",
                schema: "clients");

            // Dropping the columns discards every stored group and profession link, and Down
            // cannot bring those values back.
            migrationBuilder.DropColumn(
                name: "GroupId",
                table: "Client",
                schema: "clients");

            migrationBuilder.DropColumn(
                name: "ProfessionId",
                table: "Client",
                schema: "clients");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The column is nullable because rows that exist when Down runs have no value to
            // restore, so each gets null.
            migrationBuilder.AddColumn<Guid>(
                name: "GroupId",
                table: "Client",
                type: "uniqueidentifier",
                nullable: true,
                schema: "clients");

            migrationBuilder.AddColumn<Guid>(
                name: "ProfessionId",
                table: "Client",
                type: "uniqueidentifier",
                nullable: true,
                schema: "clients");

            migrationBuilder.CreateIndex(
                name: "IX_Client_GroupId",
                table: "Client",
                column: "GroupId",
                schema: "clients");

            migrationBuilder.CreateIndex(
                name: "IX_Client_ProfessionId",
                table: "Client",
                column: "ProfessionId",
                schema: "clients");

            // Foreign keys are added last, once their columns and indexes exist.
            migrationBuilder.AddForeignKey(
                name: "FK_Client_Groups_GroupId",
                table: "Client",
                column: "GroupId",
                schema: "clients",
                principalTable: "Groups",
                principalSchema: "clients",
                principalColumn: "Id");

            // Unlike Groups, the principal Professions table lives in the professions schema
            // rather than clients.
            migrationBuilder.AddForeignKey(
                name: "FK_Client_Professions_ProfessionId",
                table: "Client",
                column: "ProfessionId",
                schema: "clients",
                principalTable: "Professions",
                principalSchema: "professions",
                principalColumn: "Id");
        }
    }
}
