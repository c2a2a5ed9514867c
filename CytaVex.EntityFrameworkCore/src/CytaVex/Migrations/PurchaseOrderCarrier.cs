/*
 * Reworks purchases.PurchaseOrders so an order can point at a generic carrier, given as a type and
 * id pair, instead of needing a project. Up makes ProjectId optional and adds the two carrier
 * columns as nullable. It then backfills them from ProjectId and indexes them under CompanyId.
 * Down undoes these steps in reverse order, dropping the index before the columns it covers.
 */
using System;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260817143250_PurchaseOrderCarrier")]
    public partial class PurchaseOrderCarrier : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // With ProjectId nullable, an order can exist without a project and be linked only
            // through the carrier columns.
            migrationBuilder.AlterColumn<Guid>(
                name: "ProjectId",
                schema: "purchases",
                table: "PurchaseOrders",
                type: "uniqueidentifier",
                nullable: true,
                oldClrType: typeof(Guid),
                oldType: "uniqueidentifier");

            // Nullable, so the column can be added to a table that already has rows without
            // supplying a default. The SQL backfill below fills it only for rows that have a
            // ProjectId.
            migrationBuilder.AddColumn<Guid>(
                name: "CarrierId",
                schema: "purchases",
                table: "PurchaseOrders",
                type: "uniqueidentifier",
                nullable: true);

            // The backfill only changes rows where this column is still null, so rows that already
            // have a carrier type keep it.
            migrationBuilder.AddColumn<string>(
                name: "CarrierType",
                schema: "purchases",
                table: "PurchaseOrders",
                type: "nvarchar(50)",
                maxLength: 50,
                nullable: true);

            // Promotion-only data: every existing order with a project is a promotion order.
            migrationBuilder.Sql(
                "UPDATE [purchases].[PurchaseOrders] SET [CarrierType] = 'promotion', [CarrierId] = [ProjectId] " +
                "WHERE [ProjectId] IS NOT NULL AND [CarrierType] IS NULL;");

            // Built after the backfill, so the UPDATE does not also have to maintain the index.
            migrationBuilder.CreateIndex(
                name: "IX_PurchaseOrders_CompanyId_CarrierType_CarrierId",
                schema: "purchases",
                table: "PurchaseOrders",
                columns: new[] { "CompanyId", "CarrierType", "CarrierId" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index must go first, because a column can't be dropped while an index still
            // covers it.
            migrationBuilder.DropIndex(
                name: "IX_PurchaseOrders_CompanyId_CarrierType_CarrierId",
                schema: "purchases",
                table: "PurchaseOrders");

            // Dropping both carrier columns discards every stored carrier value, including any not
            // copied from ProjectId.
            migrationBuilder.DropColumn(
                name: "CarrierId",
                schema: "purchases",
                table: "PurchaseOrders");

            migrationBuilder.DropColumn(
                name: "CarrierType",
                schema: "purchases",
                table: "PurchaseOrders");

            // ProjectId becomes required again, so orders without a project can no longer be
            // stored.
            migrationBuilder.AlterColumn<Guid>(
                name: "ProjectId",
                schema: "purchases",
                table: "PurchaseOrders",
                type: "uniqueidentifier",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"),
                oldClrType: typeof(Guid),
                oldType: "uniqueidentifier",
                oldNullable: true);
        }
    }
}
