/*
 * Links listings to clients as an Entity Framework Core migration: Up adds a nullable ClientId
 * column to listings.Listings, indexes it, then adds a foreign key to clients.Client.Id. Down
 * undoes these steps in reverse order, so the constraint and index are removed before the column
 * they depend on.
 */
using System;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations;

/// <inheritdoc />
[DbContext(typeof(PlatformDbContext))]
[Migration("20251108080042_AddClientToListingTable")]
public partial class AddClientToListingTable : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Nullable, so existing listing rows receive NULL and need no client to pass the new
        // constraint.
        migrationBuilder.AddColumn<Guid>(
            name: "ClientId",
            schema: "listings",
            table: "Listings",
            type: "uniqueidentifier",
            nullable: true);

        migrationBuilder.CreateIndex(
            name: "IX_Listings_ClientId",
            schema: "listings",
            table: "Listings",
            column: "ClientId");

        // NoAction means the database rejects deleting or re-keying a client that listings still
        // reference, instead of cascading.
        migrationBuilder.AddForeignKey(
            name: "FK_Listings_Client_ClientId",
            schema: "listings",
            table: "Listings",
            column: "ClientId",
            principalSchema: "clients",
            principalTable: "Client",
            principalColumn: "Id",
            onDelete: ReferentialAction.NoAction,
            onUpdate: ReferentialAction.NoAction);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropped first because the column cannot be removed while this constraint and the index
        // still reference it.
        migrationBuilder.DropForeignKey(
            name: "FK_Listings_Client_ClientId",
            schema: "listings",
            table: "Listings");

        migrationBuilder.DropIndex(
            name: "IX_Listings_ClientId",
            schema: "listings",
            table: "Listings");

        migrationBuilder.DropColumn(
            name: "ClientId",
            schema: "listings",
            table: "Listings");
    }
}
