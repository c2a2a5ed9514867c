/*
 * An Entity Framework Core migration that links tags to clients. Up adds a nullable ClientId
 * column to clients.Tags, indexes it, and makes it a foreign key to clients.Client.Id. Down undoes
 * these steps in reverse order.
 */
using System;
using cytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace cytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(cytaVexDbContext))]
    [Migration("20241205063637_AddTagsRelationShipInClientTableFix")]
    public partial class AddTagsRelationShipInClientTableFix : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so rows already in Tags stay valid without a client, and no default value
            // has to be supplied for them.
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

            // Relies on the column added above; every non-null ClientId must then match an Id in
            // clients.Client.
            migrationBuilder.AddForeignKey(
                name: "FK_Tags_Client_ClientId",
                schema: "clients",
                table: "Tags",
                column: "ClientId",
                principalSchema: "clients",
                principalTable: "Client",
                principalColumn: "Id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Runs first because the column cannot be dropped while this constraint still refers
            // to it.
            migrationBuilder.DropForeignKey(
                name: "FK_Tags_Client_ClientId",
                schema: "clients",
                table: "Tags");

            migrationBuilder.DropIndex(
                name: "IX_Tags_ClientId",
                schema: "clients",
                table: "Tags");

            // Dropping the column discards every client link stored in it, so running Down loses
            // that data.
            migrationBuilder.DropColumn(
                name: "ClientId",
                schema: "clients",
                table: "Tags");
        }
    }
}
