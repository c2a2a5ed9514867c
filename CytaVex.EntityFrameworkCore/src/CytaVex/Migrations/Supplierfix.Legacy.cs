/*
 * Repoints the Supplier-to-Categories foreign key in the suppliers schema from column CategoryId1
 * to CategoryId, and Down reverses it. Each direction drops the key, then its index, before
 * touching columns, since a column cannot be dropped while a constraint or index still depends on
 * it.
 */
using System;
using cytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace cytaVex.Migrations;

[DbContext(typeof(cytaVexDbContext))]
[Migration("20250118095433_Supplierfix")]
public partial class Supplierfix : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropForeignKey(
            name: "FK_Supplier_Categories_CategoryId1",
            schema: "suppliers",
            table: "Supplier");

        migrationBuilder.DropIndex(
            name: "IX_Supplier_CategoryId1",
            schema: "suppliers",
            table: "Supplier");

        // Values held in CategoryId1 are discarded here and are not copied into CategoryId.
        migrationBuilder.DropColumn(
            name: "CategoryId1",
            schema: "suppliers",
            table: "Supplier");

        // CategoryId is not added by this migration, so it must already exist on Supplier.
        migrationBuilder.CreateIndex(
            name: "IX_Supplier_CategoryId",
            schema: "suppliers",
            table: "Supplier",
            column: "CategoryId");

        // Fails if any existing CategoryId value has no matching Categories.Id; NoAction means
        // deleting a referenced category is rejected.
        migrationBuilder.AddForeignKey(
            name: "FK_Supplier_Categories_CategoryId",
            schema: "suppliers",
            table: "Supplier",
            column: "CategoryId",
            principalSchema: "suppliers",
            principalTable: "Categories",
            principalColumn: "Id",
            onDelete: ReferentialAction.NoAction);
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropForeignKey(
            name: "FK_Supplier_Categories_CategoryId",
            schema: "suppliers",
            table: "Supplier");

        migrationBuilder.DropIndex(
            name: "IX_Supplier_CategoryId",
            schema: "suppliers",
            table: "Supplier");

        // Re-added as nullable, so every existing row gets null; the values dropped in Up are not
        // restored.
        migrationBuilder.AddColumn<Guid>(
            name: "CategoryId1",
            schema: "suppliers",
            table: "Supplier",
            type: "uniqueidentifier",
            nullable: true);

        migrationBuilder.CreateIndex(
            name: "IX_Supplier_CategoryId1",
            schema: "suppliers",
            table: "Supplier",
            column: "CategoryId1");

        migrationBuilder.AddForeignKey(
            name: "FK_Supplier_Categories_CategoryId1",
            schema: "suppliers",
            table: "Supplier",
            column: "CategoryId1",
            principalSchema: "suppliers",
            principalTable: "Categories",
            principalColumn: "Id",
            onDelete: ReferentialAction.NoAction);
    }
}
