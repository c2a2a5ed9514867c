/*
 * Changes the two foreign keys on suppliers.SupplierProjects, the one to projects.Projects and the
 * one to suppliers.Supplier, so that deleting either parent row also deletes its link rows. Up
 * drops each constraint and re-adds it with cascade delete. Down drops the cascading constraints
 * and re-adds them with no explicit delete rule.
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
    [Migration("20250716134914_OnSupplierAndProjectDeleteDeleteSupplierProjectRelationshipImplemented")]
    public partial class OnSupplierAndProjectDeleteDeleteSupplierProjectRelationshipImplemented : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A delete rule can't be changed on an existing constraint, so each key is dropped
            // first; re-adding it under the same name would otherwise clash with the existing one.
            migrationBuilder.DropForeignKey(
                name: "FK_SupplierProjects_Projects_ProjectId",
                table: "SupplierProjects",
                schema: "suppliers");

            migrationBuilder.DropForeignKey(
                name: "FK_SupplierProjects_Supplier_SupplierId",
                table: "SupplierProjects",
                schema: "suppliers");

            // With Cascade, deleting a projects.Projects row also deletes every SupplierProjects
            // row whose ProjectId matches it.
            migrationBuilder.AddForeignKey(
                name: "FK_SupplierProjects_Projects_ProjectId",
                table: "SupplierProjects",
                column: "ProjectId",
                principalTable: "Projects",
                schema: "suppliers",
                principalSchema: "projects",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // Likewise, deleting a suppliers.Supplier row also deletes that supplier's
            // SupplierProjects rows.
            migrationBuilder.AddForeignKey(
                name: "FK_SupplierProjects_Supplier_SupplierId",
                table: "SupplierProjects",
                column: "SupplierId",
                schema: "suppliers",
                principalSchema: "suppliers",
                principalTable: "Supplier",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down undoes Up in the same order: the cascading constraints are dropped before the
            // originals are restored.
            migrationBuilder.DropForeignKey(
                name: "FK_SupplierProjects_Projects_ProjectId",
                table: "SupplierProjects",
                schema: "suppliers");

            migrationBuilder.DropForeignKey(
                name: "FK_SupplierProjects_Supplier_SupplierId",
                table: "SupplierProjects",
                schema: "suppliers");

            // Without onDelete, AddForeignKey uses its default, NoAction, so the database rejects
            // deleting a project that still has SupplierProjects rows.
            migrationBuilder.AddForeignKey(
                name: "FK_SupplierProjects_Projects_ProjectId",
                table: "SupplierProjects",
                column: "ProjectId",
                principalTable: "Projects",
                schema: "suppliers",
                principalSchema: "projects",
                principalColumn: "Id");

            // The same NoAction default applies to suppliers that still have link rows.
            migrationBuilder.AddForeignKey(
                name: "FK_SupplierProjects_Supplier_SupplierId",
                table: "SupplierProjects",
                column: "SupplierId",
                schema: "suppliers",
                principalSchema: "suppliers",
                principalTable: "Supplier",
                principalColumn: "Id");
        }
    }
}
