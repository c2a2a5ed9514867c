/*
 * Converts suppliers from a single category reference to a many-to-many link table in the
 * suppliers schema on SQL Server. Up removes the old foreign key, index and category columns,
 * builds the SupplierCategory join table and fills it from each supplier's current category. Down
 * drops the join table and restores the old columns, index and foreign key. The calls run in the
 * listed order, and later steps rely on earlier ones.
 */
#nullable disable

using System;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;

namespace CytaVex.Migrations;

[DbContext(typeof(PlatformDbContext))]
[Migration("20250324042730_SetManyToManyRelationshipOfSupplierAndCategory")]
public partial class SetManyToManyRelationshipOfSupplierAndCategory : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The foreign key goes first and the index second, because SQL Server will not drop a
        // column that a constraint or index still refers to. Existing category values are
        // copied into the new join table before CategoryId is dropped.
        migrationBuilder.DropForeignKey(
            name: "FK_Supplier_Categories_CategoryId",
            table: "Supplier",
            schema: "suppliers");

        migrationBuilder.DropIndex(
            name: "IX_Supplier_CategoryId",
            table: "Supplier",
            schema: "suppliers");

        // CategoryIds is an nvarchar(max) column, as Down shows, and it is dropped outright; its
        // values are not carried into the join table.
        migrationBuilder.DropColumn(
            name: "CategoryIds",
            table: "Supplier",
            schema: "suppliers");

        migrationBuilder.CreateTable(
            name: "SupplierCategory",
            schema: "suppliers",
            columns: table => new
            {
                SupplierId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                CategoriesId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
            },
            constraints: table =>
            {
                // The composite key lets each supplier and category pair appear only once, and
                // because CategoriesId leads it, the key also serves lookups by category.
                table.PrimaryKey("PK_SupplierCategory", x => new { x.CategoriesId, x.SupplierId });
                // Restrict means a category that is still linked to any supplier cannot be
                // deleted.
                table.ForeignKey(
                    name: "FK_SupplierCategory_Categories_CategoriesId",
                    column: x => x.CategoriesId,
                    principalTable: "Categories",
                    principalSchema: "suppliers",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Restrict);
                // Cascade means deleting a supplier also deletes its link rows.
                table.ForeignKey(
                    name: "FK_SupplierCategory_Suppliers_SupplierId",
                    column: x => x.SupplierId,
                    principalTable: "Supplier",
                    principalSchema: "suppliers",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // Each supplier has at most one CategoryId, so this yields at most one row per supplier;
        // for example, supplier S with category C gives (S, C), and no pair can clash with the
        // key. Rows with NULL are skipped because both join columns are non-nullable.
        migrationBuilder.Sql(
            "INSERT INTO [suppliers].[SupplierCategory] ([SupplierId], [CategoriesId]) " +
            "SELECT [Id], [CategoryId] FROM [suppliers].[Supplier] WHERE [CategoryId] IS NOT NULL");

        migrationBuilder.DropColumn(
            name: "CategoryId",
            table: "Supplier",
            schema: "suppliers");

        // The primary key leads with CategoriesId, so this separate index covers lookups by
        // supplier alone.
        migrationBuilder.CreateIndex(
            name: "IX_SupplierCategory_SupplierId",
            table: "SupplierCategory",
            column: "SupplierId",
            schema: "suppliers");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // The link rows go with the table; they are not written back to CategoryId.
        migrationBuilder.DropTable(
            name: "SupplierCategory",
            schema: "suppliers");

        // Both restored columns are nullable, so existing suppliers get NULL in them.
        migrationBuilder.AddColumn<Guid>(
            name: "CategoryId",
            table: "Supplier",
            type: "uniqueidentifier",
            nullable: true,
            schema: "suppliers");

        migrationBuilder.AddColumn<string>(
            name: "CategoryIds",
            table: "Supplier",
            type: "nvarchar(max)",
            nullable: true,
            schema: "suppliers");

        // The index and the foreign key need CategoryId to exist, so they come after the AddColumn
        // calls.
        migrationBuilder.CreateIndex(
            name: "IX_Supplier_CategoryId",
            table: "Supplier",
            column: "CategoryId",
            schema: "suppliers");

        migrationBuilder.AddForeignKey(
            name: "FK_Supplier_Categories_CategoryId",
            table: "Supplier",
            column: "CategoryId",
            principalTable: "Categories",
            schema: "suppliers",
            principalSchema: "suppliers",
            principalColumn: "Id");
    }
}
