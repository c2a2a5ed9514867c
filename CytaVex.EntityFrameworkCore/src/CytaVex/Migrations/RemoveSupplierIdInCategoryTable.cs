/*
 * Removes the SupplierId column from the Categories table in the suppliers schema, and on rollback
 * puts it back as a nullable GUID column.
 */
using System;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20250323085932_RemoveSupplierIdInCategoryTable")]
    public partial class RemoveSupplierIdInCategoryTable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored supplier id, so rolling back cannot bring
            // those values back.
            migrationBuilder.DropColumn(
                name: "SupplierId",
                table: "Categories",
                schema: "suppliers");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Nullable with a null default, so existing category rows stay valid when the column
            // returns, though every value in it is empty.
            migrationBuilder.AddColumn<Guid>(
                name: "SupplierId",
                table: "Categories",
                type: "uniqueidentifier",
                nullable: true,
                defaultValue: null,
                schema: "suppliers");
        }
    }
}
