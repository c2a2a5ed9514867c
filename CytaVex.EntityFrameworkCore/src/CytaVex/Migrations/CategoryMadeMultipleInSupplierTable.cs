/*
 * Converts the single category reference on each supplier row into a separate supplier-to-category
 * pairing table, so a supplier can hold several categories, and drops the unused tag column. Up
 * moves existing values into the new table before removing the old column; Down restores the old
 * columns, index and foreign key but does not copy pairings back.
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
    [Migration("20250323084030_CategoryMadeMultipleInSupplierTable")]
    public partial class CategoryMadeMultipleInSupplierTable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The constraint and the index below must go before the CategoryId column is dropped
            // later, because SQL Server refuses to drop a column that an index or foreign key
            // still uses.
            migrationBuilder.DropForeignKey(
                name: "FK_Supplier_Categories_CategoryId",
                table: "Supplier",
                schema: "suppliers");

            migrationBuilder.DropIndex(
                name: "IX_Supplier_CategoryId",
                table: "Supplier",
                schema: "suppliers");

            migrationBuilder.DropColumn(
                name: "TagIds",
                table: "Supplier",
                schema: "suppliers");

            // Each row pairs one supplier with one category; both columns are non-null, so rows
            // from the copy below need non-null values.
            migrationBuilder.CreateTable(
                name: "SupplierCategory",
                schema: "suppliers",
                columns: table => new
                {
                    SupplierId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CategoryId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                });

            // Existing single category values are copied into SupplierCategory before the
            // column is dropped, so each supplier keeps its category after this runs.
            migrationBuilder.Sql(
                "INSERT INTO [suppliers].[SupplierCategory] ([SupplierId], [CategoryId]) " +
                "SELECT [Id], [CategoryId] FROM [suppliers].[Supplier] WHERE [CategoryId] IS NOT NULL");

            migrationBuilder.DropColumn(
                name: "CategoryId",
                table: "Supplier",
                schema: "suppliers");

            // Indexing SupplierId keeps per-supplier category lookups from scanning the whole
            // pairing table.
            migrationBuilder.CreateIndex(
                name: "IX_SupplierCategory_SupplierId",
                table: "SupplierCategory",
                column: "SupplierId",
                schema: "suppliers");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The pairing table is dropped first, so its rows are not returned to the restored
            // CategoryId column.
            migrationBuilder.DropTable(
                name: "SupplierCategory",
                schema: "suppliers");

            // Nullable, so the column can be added while existing supplier rows receive null.
            migrationBuilder.AddColumn<Guid>(
                name: "CategoryId",
                table: "Supplier",
                type: "uniqueidentifier",
                nullable: true,
                schema: "suppliers");

            migrationBuilder.AddColumn<string>(
                name: "TagIds",
                table: "Supplier",
                type: "nvarchar(max)",
                nullable: true,
                schema: "suppliers");

            migrationBuilder.CreateIndex(
                name: "IX_Supplier_CategoryId",
                table: "Supplier",
                column: "CategoryId",
                schema: "suppliers");

            // With NoAction, deleting a category that a supplier still references fails instead of
            // cascading.
            migrationBuilder.AddForeignKey(
                name: "FK_Supplier_Categories_CategoryId",
                table: "Supplier",
                column: "CategoryId",
                principalTable: "Categories",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction,
                principalSchema: "suppliers",
                schema: "suppliers");
        }
    }
}
