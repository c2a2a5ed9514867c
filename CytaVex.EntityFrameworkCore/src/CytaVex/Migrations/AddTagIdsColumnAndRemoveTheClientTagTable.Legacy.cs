/*
 * Moves tag membership from a ClientId foreign key on each Tags row and a ClientTags table to a
 * single TagIds text column on Client, in the clients schema. Up removes the old structures before
 * adding the new column, and Down reverses each step in the opposite order. Values are not copied
 * between the old and new shapes.
 */
using System;
using cytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;

#nullable disable

namespace cytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(cytaVexDbContext))]
    [Migration("20241205080131_AddTagIdsColumnAndRemoveTheClientTagTable")]
    public partial class AddTagIdsColumnAndRemoveTheClientTagTable : Migration
    {
        /// <inheritdoc />
		protected override void Up(MigrationBuilder migrationBuilder)
		{
			// The constraint goes first because it depends on ClientId, so the index and column
			// beneath it cannot be removed while it exists.
			migrationBuilder.DropForeignKey(
				name: "FK_Tags_Client_ClientId",
				schema: "clients",
				table: "Tags");

			migrationBuilder.DropTable(
				name: "ClientTags",
				schema: "clients");

			migrationBuilder.DropIndex(
				name: "IX_Tags_ClientId",
				schema: "clients",
				table: "Tags");

			migrationBuilder.DropColumn(
				name: "ClientId",
				schema: "clients",
				table: "Tags");

			// Nullable, so existing Client rows get NULL and need no default value.
			migrationBuilder.AddColumn<string>(
				name: "TagIds",
				schema: "clients",
				table: "Client",
				nullable: true,
				type: "nvarchar(max)");
		}

		/// <inheritdoc />
		protected override void Down(MigrationBuilder migrationBuilder)
		{
			migrationBuilder.DropColumn(
				name: "TagIds",
				schema: "clients",
				table: "Client");

			// Re-added as nullable, so Tags rows have no client after Down.
			migrationBuilder.AddColumn<Guid>(
				name: "ClientId",
				schema: "clients",
				table: "Tags",
				nullable: true,
				type: "uniqueidentifier");

			migrationBuilder.CreateTable(
				name: "ClientTags",
				schema: "clients",
				columns: table => new
				{
					ClientId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
					TagId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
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

			// Added last, once ClientId and its index exist again.
			migrationBuilder.AddForeignKey(
				name: "FK_Tags_Client_ClientId",
				schema: "clients",
				table: "Tags",
				column: "ClientId",
				principalSchema: "clients",
				principalTable: "Client",
				principalColumn: "Id");
		}
	}
}
