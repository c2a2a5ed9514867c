/*
 * Links purchase orders to construction tasks, and construction tasks to a supplier, across the
 * "purchases" and "chantier" schemas. Up adds three nullable columns and then two composite
 * indexes that start with CompanyId. Down undoes this in reverse order: it drops the indexes
 * before the columns, because SQL Server refuses to drop a column that an index still uses.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    [DbContext(typeof(CytaVex.EntityFrameworkCore.PlatformDbContext))]
    [Migration("20260816160643_TaskSupplierAndOrderLink")]
    /// <inheritdoc />
    public partial class TaskSupplierAndOrderLink : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing orders get NULL and need no default value. The link is a plain
            // column with an index; no foreign key constraint is added.
            migrationBuilder.AddColumn<Guid>(
                name: "ConstructionTaskId",
                table: "PurchaseOrders",
                type: "uniqueidentifier",
                nullable: true,
                schema: "purchases");

            migrationBuilder.AddColumn<Guid>(
                name: "SupplierId",
                table: "ConstructionTasks",
                type: "uniqueidentifier",
                nullable: true,
                schema: "chantier");

            // The maxLength matches nvarchar(200), so a name longer than 200 characters fails when
            // saved.
            migrationBuilder.AddColumn<string>(
                name: "SupplierName",
                table: "ConstructionTasks",
                type: "nvarchar(200)",
                maxLength: 200,
                nullable: true,
                schema: "chantier");

            // CompanyId comes first, so this index serves lookups by company, or by company plus
            // task, but not by task alone.
            migrationBuilder.CreateIndex(
                name: "IX_PurchaseOrders_CompanyId_ConstructionTaskId",
                table: "PurchaseOrders",
                columns: new[] { "CompanyId", "ConstructionTaskId" },
                schema: "purchases");

            migrationBuilder.CreateIndex(
                name: "IX_ConstructionTasks_CompanyId_SupplierId",
                table: "ConstructionTasks",
                columns: new[] { "CompanyId", "SupplierId" },
                schema: "chantier");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The indexes must be dropped before the columns they cover.
            migrationBuilder.DropIndex(
                name: "IX_PurchaseOrders_CompanyId_ConstructionTaskId",
                table: "PurchaseOrders",
                schema: "purchases");

            migrationBuilder.DropIndex(
                name: "IX_ConstructionTasks_CompanyId_SupplierId",
                table: "ConstructionTasks",
                schema: "chantier");

            migrationBuilder.DropColumn(
                name: "ConstructionTaskId",
                table: "PurchaseOrders",
                schema: "purchases");

            migrationBuilder.DropColumn(
                name: "SupplierId",
                table: "ConstructionTasks",
                schema: "chantier");

            migrationBuilder.DropColumn(
                name: "SupplierName",
                table: "ConstructionTasks",
                schema: "chantier");
        }
    }
}
