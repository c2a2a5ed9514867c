/*
 * Adds a nullable ClientId column to clients.Tags, indexes it and ties it by foreign key to
 * clients.Client.Id, and Down removes the three in reverse order.
 */
using System;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20241205063637_AddTagsRelationShipInClientTableFix")]
    public partial class AddTagsRelationShipInClientTableFix : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing tag rows stay valid with a null client and no default value is
            // needed.
            migrationBuilder.AddColumn<Guid>(
                name: "ClientId",
                schema: "clients",
                table: "Tags",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_Tags_ClientId",
                schema: "clients",
                table: "Tags",
                column: "ClientId");

            // NoAction makes the database reject deleting a client that still has tags, instead of
            // cascading or nulling them.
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

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign key and index go first because SQL Server refuses to drop a column that
            // a constraint or index still references.
            migrationBuilder.DropForeignKey(
                name: "FK_Tags_Client_ClientId",
                schema: "clients",
                table: "Tags");

            migrationBuilder.DropIndex(
                name: "IX_Tags_ClientId",
                schema: "clients",
                table: "Tags");

            migrationBuilder.DropColumn(
                name: "ClientId",
                schema: "clients",
                table: "Tags");
        }
    }
}
