/*
 * Removes the group and profession references from the Client table in the clients schema, as an
 * Entity Framework Core migration that Down reverses. Up drops each foreign key first, then its
 * index, then the column itself, because SQL Server will not drop a column that a constraint or
 * index still depends on. Down rebuilds the same objects in the opposite order: columns, then
 * indexes, then foreign keys.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(CytaVex.EntityFrameworkCore.PlatformDbContext))]
    [Migration("20241204084520_ProfessionAndContactGroupClientsRemoved")]
    public partial class ProfessionAndContactGroupClientsRemoved : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Constraints go before the indexes and columns they use, since dropping the column
            // while its foreign key still exists would fail.
            migrationBuilder.DropForeignKey(
                name: "FK_Client_Groups_GroupId",
                schema: "clients",
                table: "Client");

            migrationBuilder.DropForeignKey(
                name: "FK_Client_Professions_ProfessionId",
                schema: "clients",
                table: "Client");

            migrationBuilder.DropIndex(
                name: "IX_Client_GroupId",
                schema: "clients",
                table: "Client");

            migrationBuilder.DropIndex(
                name: "IX_Client_ProfessionId",
                schema: "clients",
                table: "Client");

            // Dropping these columns discards the stored group and profession links of all rows,
            // and Down cannot bring those values back.
            migrationBuilder.DropColumn(
                name: "GroupId",
                schema: "clients",
                table: "Client");

            migrationBuilder.DropColumn(
                name: "ProfessionId",
                schema: "clients",
                table: "Client");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The columns come back nullable, so existing rows get null and pass the foreign keys
            // added below without needing a matching Groups or Professions row.
            migrationBuilder.AddColumn<Guid>(
                name: "GroupId",
                schema: "clients",
                table: "Client",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "ProfessionId",
                schema: "clients",
                table: "Client",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_Client_GroupId",
                schema: "clients",
                table: "Client",
                column: "GroupId");

            migrationBuilder.CreateIndex(
                name: "IX_Client_ProfessionId",
                schema: "clients",
                table: "Client",
                column: "ProfessionId");

            migrationBuilder.AddForeignKey(
                name: "FK_Client_Groups_GroupId",
                schema: "clients",
                table: "Client",
                column: "GroupId",
                principalSchema: "clients",
                principalTable: "Groups",
                principalColumn: "Id");

            // The principal table sits in the professions schema, not in clients like the Groups
            // key above.
            migrationBuilder.AddForeignKey(
                name: "FK_Client_Professions_ProfessionId",
                schema: "clients",
                table: "Client",
                column: "ProfessionId",
                principalSchema: "professions",
                principalTable: "Professions",
                principalColumn: "Id");
        }
    }
}
