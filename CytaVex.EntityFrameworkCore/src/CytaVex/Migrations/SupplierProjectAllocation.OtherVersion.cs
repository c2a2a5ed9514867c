/*
 * Schema migration for PlatformDbContext that links supplier orders to a project and adds unit
 * data to order lines. Up adds an indexed, nullable ProjectId to SupplierOrders and two columns to
 * SupplierOrderLines; Down removes them, dropping the index first.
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
    [Migration("20260920173745_SupplierProjectAllocation")]
    public partial class SupplierProjectAllocation : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing orders get NULL instead of needing a project.
            migrationBuilder.AddColumn<Guid>(
                name: "ProjectId",
                table: "SupplierOrders",
                type: "uniqueidentifier",
                nullable: true);

            // Required column, so existing lines are filled with 1.0; decimal(18,4) keeps four
            // decimals, e.g. 2.5 is stored as 2.5000.
            migrationBuilder.AddColumn<decimal>(
                name: "QuantityPerUnit",
                table: "SupplierOrderLines",
                type: "decimal(18,4)",
                nullable: false,
                defaultValue: 1.0m);

            migrationBuilder.AddColumn<string>(
                name: "Unit",
                table: "SupplierOrderLines",
                type: "nvarchar(max)",
                nullable: true);

            // Non-unique, so many orders may share one project.
            migrationBuilder.CreateIndex(
                name: "IX_SupplierOrders_ProjectId",
                table: "SupplierOrders",
                column: "ProjectId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index goes before its column, since SQL Server will not drop a column that an
            // index still uses.
            migrationBuilder.DropIndex(
                name: "IX_SupplierOrders_ProjectId",
                table: "SupplierOrders");

            migrationBuilder.DropColumn(
                name: "ProjectId",
                table: "SupplierOrders");

            // Stored values are lost here, and reapplying Up refills every line with 1.0.
            migrationBuilder.DropColumn(
                name: "QuantityPerUnit",
                table: "SupplierOrderLines");

            migrationBuilder.DropColumn(
                name: "Unit",
                table: "SupplierOrderLines");
        }
    }
}
