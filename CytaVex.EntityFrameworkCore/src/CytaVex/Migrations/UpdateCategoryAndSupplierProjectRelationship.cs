/*
 * Replaces the unique, null-filtered index on suppliers.SupplierProjects.CategoryId with a plain
 * non-unique index of the same name; Down restores the unique version.
 */
#nullable disable

using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20250403081757_UpdateCategoryAndSupplierProjectRelationship")]
    public partial class UpdateCategoryAndSupplierProjectRelationship : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The old index must be dropped first because the new one reuses the same name.
            migrationBuilder.DropIndex(
                name: "IX_SupplierProjects_CategoryId",
                table: "SupplierProjects",
                schema: "suppliers");

            // Non-unique, so several rows may now hold the same CategoryId.
            migrationBuilder.CreateIndex(
                name: "IX_SupplierProjects_CategoryId",
                table: "SupplierProjects",
                column: "CategoryId",
                schema: "suppliers");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_SupplierProjects_CategoryId",
                table: "SupplierProjects",
                schema: "suppliers");

            // Creating this unique index fails if two rows share a non-null CategoryId by the time
            // Down runs; the filter lets any number of rows keep a null CategoryId.
            migrationBuilder.CreateIndex(
                name: "IX_SupplierProjects_CategoryId",
                table: "SupplierProjects",
                column: "CategoryId",
                schema: "suppliers",
                unique: true,
                filter: "[CategoryId] IS NOT NULL");
        }
    }
}
