/*
 * Moves the link from suppliers.Supplier to suppliers.Categories off the CategoryId1 column and
 * onto the CategoryId column. Up removes the CategoryId1 constraint, index and column, then
 * indexes CategoryId and links it to Categories.Id; Down undoes these steps in reverse order.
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
    [Migration("20250118095433_Supplierfix")]
    public partial class Supplierfix : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The constraint and index are removed before the column, since the database refuses
            // to drop a column they still reference.
            migrationBuilder.DropForeignKey(
                name: "FK_Supplier_Categories_CategoryId1",
                schema: "suppliers",
                table: "Supplier");

            migrationBuilder.DropIndex(
                name: "IX_Supplier_CategoryId1",
                schema: "suppliers",
                table: "Supplier");

            // Values stored in CategoryId1 are discarded here; none are copied into CategoryId.
            migrationBuilder.DropColumn(
                name: "CategoryId1",
                schema: "suppliers",
                table: "Supplier");

            // CategoryId is not added here, so it must already exist on Supplier when Up runs.
            migrationBuilder.CreateIndex(
                name: "IX_Supplier_CategoryId",
                schema: "suppliers",
                table: "Supplier",
                column: "CategoryId");

            // No onDelete is passed, so EF Core's default of no referential action applies.
            migrationBuilder.AddForeignKey(
                name: "FK_Supplier_Categories_CategoryId",
                schema: "suppliers",
                table: "Supplier",
                column: "CategoryId",
                principalSchema: "suppliers",
                principalTable: "Categories",
                principalColumn: "Id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The CategoryId constraint and index are removed, but the CategoryId column itself
            // and its values stay.
            migrationBuilder.DropForeignKey(
                name: "FK_Supplier_Categories_CategoryId",
                schema: "suppliers",
                table: "Supplier");

            migrationBuilder.DropIndex(
                name: "IX_Supplier_CategoryId",
                schema: "suppliers",
                table: "Supplier");

            // Nullable, so existing rows can take the column without a default; every row starts
            // as null, so values dropped by Up are not restored.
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
                principalColumn: "Id");
        }
    }
}
