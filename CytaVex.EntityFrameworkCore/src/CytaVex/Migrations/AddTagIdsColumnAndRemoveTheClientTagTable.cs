/*
 * Reshapes the clients schema so each client's tags sit in one nullable string column, TagIds, on
 * Client, replacing the ClientTags join table and the ClientId link on Tags. Up drops the
 * Tags-to-Client foreign key, the join table, the index and the ClientId column, then adds TagIds.
 * Down drops TagIds and rebuilds the removed objects, each only after what it depends on. Neither
 * direction copies data, so ClientTags rows and ClientId values are not moved into TagIds, and
 * Down restores an empty join table.
 */
using System;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20241205080131_AddTagIdsColumnAndRemoveTheClientTagTable")]
    public partial class AddTagIdsColumnAndRemoveTheClientTagTable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The foreign key goes first because SQL Server will not drop a column that a
            // constraint still references.
            migrationBuilder.DropForeignKey(
                name: "FK_Tags_Client_ClientId",
                schema: "clients",
                table: "Tags");

            migrationBuilder.DropTable(
                name: "ClientTags",
                schema: "clients");

            // The index on ClientId must also be gone before the column can be dropped.
            migrationBuilder.DropIndex(
                name: "IX_Tags_ClientId",
                schema: "clients",
                table: "Tags");

            migrationBuilder.DropColumn(
                name: "ClientId",
                schema: "clients",
                table: "Tags");

            // Nullable, so existing Client rows get null and need no default value.
            migrationBuilder.AddColumn<string>(
                name: "TagIds",
                schema: "clients",
                table: "Client",
                type: "nvarchar(max)",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "TagIds",
                schema: "clients",
                table: "Client");

            // Re-added as nullable because restored Tags rows have no client to point at, and it
            // must exist before the index and foreign key below.
            migrationBuilder.AddColumn<Guid>(
                name: "ClientId",
                schema: "clients",
                table: "Tags",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.CreateTable(
                name: "ClientTags",
                schema: "clients",
                columns: table => new
                {
                    ClientId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    TagId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    // A composite key on both columns lets a client hold a given tag at most once.
                    table.PrimaryKey("PK_ClientTags", x => new { x.ClientId, x.TagId });
                    table.ForeignKey(
                        name: "FK_ClientTags_Client_ClientId",
                        column: x => x.ClientId,
                        principalSchema: "clients",
                        principalTable: "Client",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_ClientTags_Tags_TagId",
                        column: x => x.TagId,
                        principalSchema: "clients",
                        principalTable: "Tags",
                        principalColumn: "Id");
                });

            migrationBuilder.CreateIndex(
                name: "IX_Tags_ClientId",
                schema: "clients",
                table: "Tags",
                column: "ClientId");

            migrationBuilder.CreateIndex(
                name: "IX_ClientTags_TagId",
                schema: "clients",
                table: "ClientTags",
                column: "TagId");

            // Added last, once the column and its index exist; NoAction rejects deleting a Client
            // that a Tags row still references.
            migrationBuilder.AddForeignKey(
                name: "FK_Tags_Client_ClientId",
                schema: "clients",
                table: "Tags",
                column: "ClientId",
                principalSchema: "clients",
                principalTable: "Client",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);
        }
    }
}
