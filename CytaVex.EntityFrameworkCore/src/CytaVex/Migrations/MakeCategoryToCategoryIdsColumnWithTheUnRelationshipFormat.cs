/*
 * Replaces the suppliers.SupplierCategory link table with a single nullable CategoryId foreign key
 * on Supplier, plus a non-null CategoryIds text column. Up adds both columns, copies a category
 * into each supplier from the link table, and only then drops that table, indexes CategoryId and
 * binds it to Categories. Down undoes the schema in reverse order and recreates the link table.
 */
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20250323115613_MakeCategoryToCategoryIdsColumnWithTheUnRelationshipFormat")]
    public partial class MakeCategoryToCategoryIdsColumnWithTheUnRelationshipFormat : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows take NULL rather than a Guid that no category has, and the
            // foreign key added below holds on a table that already has suppliers.
            migrationBuilder.AddColumn<Guid>(
                name: "CategoryId",
                schema: "suppliers",
                table: "Supplier",
                type: "uniqueidentifier",
                nullable: true);

            // Non-null with an empty-string default, so rows already in Supplier get "" and the
            // NOT NULL rule holds without a separate data pass; nothing in Up fills it with ids.
            migrationBuilder.AddColumn<string>(
                name: "CategoryIds",
                schema: "suppliers",
                table: "Supplier",
                type: "nvarchar(max)",
                nullable: false,
                defaultValue: "");

            // Each supplier's category is carried from the link table into CategoryId before the
            // table is dropped.
            migrationBuilder.Sql(
                "UPDATE s SET s.[CategoryId] = (SELECT TOP 1 sc.[CategoryId] FROM [suppliers].[SupplierCategory] sc " +
                "WHERE sc.[SupplierId] = s.[Id]) FROM [suppliers].[Supplier] s");

            // Must follow the UPDATE above, which reads this table; a supplier with several links
            // keeps just one of them, and one with no link keeps NULL.
            migrationBuilder.DropTable(
                name: "SupplierCategory",
                schema: "suppliers");

            migrationBuilder.CreateIndex(
                name: "IX_Supplier_CategoryId",
                schema: "suppliers",
                table: "Supplier",
                column: "CategoryId");

            // NoAction means the database refuses to delete a category that a supplier still
            // points at, rather than clearing or deleting that supplier.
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

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The key goes before the CategoryId column is dropped below, since a column cannot be
            // dropped while a constraint still uses it.
            migrationBuilder.DropForeignKey(
                name: "FK_Supplier_Categories_CategoryId",
                schema: "suppliers",
                table: "Supplier");

            migrationBuilder.DropIndex(
                name: "IX_Supplier_CategoryId",
                schema: "suppliers",
                table: "Supplier");

            migrationBuilder.DropColumn(
                name: "CategoryId",
                schema: "suppliers",
                table: "Supplier");

            migrationBuilder.DropColumn(
                name: "CategoryIds",
                schema: "suppliers",
                table: "Supplier");

            // The link table comes back empty and without a primary key, and CategoryId is already
            // gone by now, so a rollback keeps no record of each supplier's category.
            migrationBuilder.CreateTable(
                name: "SupplierCategory",
                schema: "suppliers",
                columns: table => new
                {
                    SupplierId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CategoryId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                });

            migrationBuilder.CreateIndex(
                name: "IX_SupplierCategory_SupplierId",
                schema: "suppliers",
                table: "SupplierCategory",
                column: "SupplierId");
        }
    }
}
