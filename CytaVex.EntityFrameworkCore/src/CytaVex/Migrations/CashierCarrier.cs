/*
 * Moves cashier lookups in the cashiers.Cashier table from an index on CompanyId alone to a
 * composite index on CompanyId, CarrierType and CarrierId. Up adds the two nullable carrier
 * columns, fills them from ProjectId, then builds the new index. Each step needs the one before
 * it, because the SQL and the index both refer to the new columns. Down undoes the steps in
 * reverse order.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(CytaVex.EntityFrameworkCore.PlatformDbContext))]
    [Migration("20260817153043_CashierCarrier")]
    public partial class CashierCarrier : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_Cashier_CompanyId",
                table: "Cashier",
                schema: "cashiers");

            migrationBuilder.AddColumn<Guid>(
                name: "CarrierId",
                table: "Cashier",
                schema: "cashiers",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "CarrierType",
                table: "Cashier",
                schema: "cashiers",
                type: "nvarchar(50)",
                maxLength: 50,
                nullable: true);

            // Only rows that have a ProjectId and no CarrierType yet are changed, so rows with a
            // null ProjectId keep both carrier columns null. For example, a row with ProjectId X
            // becomes CarrierType 'promotion', CarrierId X.
            migrationBuilder.Sql("UPDATE [cashiers].[Cashier] SET [CarrierType] = 'promotion', [CarrierId] = [ProjectId] WHERE [ProjectId] IS NOT NULL AND [CarrierType] IS NULL;");

            // CompanyId leads the key, so lookups on CompanyId alone can still seek on this index.
            migrationBuilder.CreateIndex(
                name: "IX_Cashier_CompanyId_CarrierType_CarrierId",
                table: "Cashier",
                schema: "cashiers",
                columns: new[] { "CompanyId", "CarrierType", "CarrierId" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // This index must be dropped before the columns it covers can be dropped.
            migrationBuilder.DropIndex(
                name: "IX_Cashier_CompanyId_CarrierType_CarrierId",
                table: "Cashier",
                schema: "cashiers");

            // Dropping the columns discards the copied values, but ProjectId is left unchanged.
            migrationBuilder.DropColumn(
                name: "CarrierId",
                table: "Cashier",
                schema: "cashiers");

            migrationBuilder.DropColumn(
                name: "CarrierType",
                table: "Cashier",
                schema: "cashiers");

            migrationBuilder.CreateIndex(
                name: "IX_Cashier_CompanyId",
                table: "Cashier",
                schema: "cashiers",
                column: "CompanyId");
        }
    }
}
