/*
 * Replaces the text Tags column on Client with a ClientTags table of client and tag id pairs, and
 * renames the Tag table to Tags with a matching key name. Down undoes each step in reverse order.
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
    [Migration("20241205055014_AddTagsRelationShipInClientTable")]
    public partial class AddTagsRelationShipInClientTable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The key is dropped before the rename so it can be re-added below under a name that
            // matches the new table name.
            migrationBuilder.DropPrimaryKey(
                name: "PK_Tag",
                schema: "clients",
                table: "Tag");

            // Dropping the column discards whatever tag text it held; nothing here copies it into
            // ClientTags.
            migrationBuilder.DropColumn(
                name: "Tags",
                schema: "clients",
                table: "Client");

            migrationBuilder.RenameTable(
                name: "Tag",
                schema: "clients",
                newName: "Tags",
                newSchema: "clients");

            migrationBuilder.AddPrimaryKey(
                name: "PK_Tags",
                schema: "clients",
                table: "Tags",
                column: "Id");

            // Each row links one client id to one tag id; neither column accepts null.
            migrationBuilder.CreateTable(
                name: "ClientTags",
                schema: "clients",
                columns: table => new
                {
                    ClientId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    TagId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                });

            // The index on TagId serves lookups of the clients that carry a given tag.
            migrationBuilder.CreateIndex(
                name: "IX_ClientTags_TagId",
                schema: "clients",
                table: "ClientTags",
                column: "TagId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The link table goes first, since the renames below restore the old table layout.
            migrationBuilder.DropTable(
                name: "ClientTags",
                schema: "clients");

            migrationBuilder.DropPrimaryKey(
                name: "PK_Tags",
                schema: "clients",
                table: "Tags");

            migrationBuilder.RenameTable(
                name: "Tags",
                schema: "clients",
                newName: "Tag",
                newSchema: "clients");

            // The column is restored as nullable and empty, because the tag text dropped in Up is
            // not rebuilt.
            migrationBuilder.AddColumn<string>(
                name: "Tags",
                schema: "clients",
                table: "Client",
                type: "nvarchar(max)",
                nullable: true);

            // The old key name is added only after the rename back, so it is created on the Tag
            // table.
            migrationBuilder.AddPrimaryKey(
                name: "PK_Tag",
                schema: "clients",
                table: "Tag",
                column: "Id");
        }
    }
}
