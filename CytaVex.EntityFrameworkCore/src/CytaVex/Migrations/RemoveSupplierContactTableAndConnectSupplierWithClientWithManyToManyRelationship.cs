/*
 * Creates the join table that links clients to suppliers in a many-to-many relation when the
 * migration is applied. Each row pairs one client id with one supplier id, and each id points at a
 * table in the clients or suppliers schema. The DbContext attribute ties the migration to
 * PlatformDbContext.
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
    [Migration("20250404122603_RemoveSupplierContactTableAndConnectSupplierWithClientWithManyToManyRelationship")]
    public partial class RemoveSupplierContactTableAndConnectSupplierWithClientWithManyToManyRelationship : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // No schema is passed here, unlike the clients and suppliers schemas of the two
            // referenced tables.
            migrationBuilder.CreateTable(
                name: "SupplierClient",
                columns: table => new
                {
                    ClientId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    SupplierId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key lets a client-supplier pair be stored only once: inserting
                    // (C1, S1) twice fails, but (C1, S2) is allowed.
                    table.PrimaryKey("PK_SupplierClient", x => new { x.ClientId, x.SupplierId });
                    // Restrict blocks deleting a client that still has rows here, so its links
                    // must be removed first.
                    table.ForeignKey(
                        name: "FK_SupplierClient_Client_ClientId",
                        column: x => x.ClientId,
                        principalSchema: "clients",
                        principalTable: "Client",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                    // Suppliers follow the same rule: a supplier with links here cannot be deleted
                    // until those rows are gone.
                    table.ForeignKey(
                        name: "FK_SupplierClient_Supplier_SupplierId",
                        column: x => x.SupplierId,
                        principalSchema: "suppliers",
                        principalTable: "Supplier",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Restrict);
                });
        }
    }
}
