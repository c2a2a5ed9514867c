/*
 * Creates the SupplierCategory join table that records which categories each supplier belongs to,
 * giving the two entities a many-to-many link.
 */
using System;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable
namespace CytaVex.Migrations;

[DbContext(typeof(PlatformDbContext))]
[Migration("20250324042730_SetManyToManyRelationshipOfSupplierAndCategory")]
public partial class SetManyToManyRelationshipOfSupplierAndCategory : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {

        // If an insert omits a column, SQL Server fills it with a new GUID via NEWID(), and the
        // foreign keys below then require that GUID to exist in the parent table.
        migrationBuilder.CreateTable(
            name: "SupplierCategory",
            columns: table => new
            {
                CategoryId = table.Column<Guid>(type: "uniqueidentifier", defaultValueSql: "NEWID()"),
                SupplierId = table.Column<Guid>(type: "uniqueidentifier", defaultValueSql: "NEWID()")
            },
            constraints: table =>
            {
                // The composite key allows each category and supplier pair only once, so a
                // duplicate link is rejected.
                table.PrimaryKey("PK_SupplierCategory", x => new { x.CategoryId, x.SupplierId });
                // Deleting a category in suppliers.Categories also deletes its link rows here.
                table.ForeignKey(
                    name: "FK_SupplierCategory_Categories_CategoryId",
                    column: x => x.CategoryId,
                    principalSchema: "suppliers",
                    principalTable: "Categories",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
                // Deleting a supplier in suppliers.Supplier likewise deletes all of its link rows.
                table.ForeignKey(
                    name: "FK_SupplierCategory_Supplier_SupplierId",
                    column: x => x.SupplierId,
                    principalSchema: "suppliers",
                    principalTable: "Supplier",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });
    }
}
