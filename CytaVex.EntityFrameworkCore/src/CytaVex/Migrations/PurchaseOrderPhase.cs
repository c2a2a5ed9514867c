/*
 * Adds a nullable construction-phase reference to purchase orders and fills it from the phase of
 * each order's linked construction task; Down drops the column, discarding those values.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(global::CytaVex.EntityFrameworkCore.PlatformDbContext))]
    [Migration("20260920163727_PurchaseOrderPhase")]
    public partial class PurchaseOrderPhase : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows take the new column without a default value.
            migrationBuilder.AddColumn<Guid>(
                name: "ConstructionPhaseId",
                schema: "purchases",
                table: "PurchaseOrders",
                type: "uniqueidentifier",
                nullable: true);

            // Must run after AddColumn, which creates the column it sets. The inner join leaves
            // the column null for orders with no task or whose task id matches no row.
            migrationBuilder.Sql(@"
                UPDATE o
                SET o.ConstructionPhaseId = t.PhaseId
                FROM purchases.PurchaseOrders o
                INNER JOIN chantier.ConstructionTasks t ON t.Id = o.ConstructionTaskId
                WHERE o.ConstructionTaskId IS NOT NULL;");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Running Up again re-derives the values from the tasks.
            migrationBuilder.DropColumn(
                name: "ConstructionPhaseId",
                schema: "purchases",
                table: "PurchaseOrders");
        }
    }
}
