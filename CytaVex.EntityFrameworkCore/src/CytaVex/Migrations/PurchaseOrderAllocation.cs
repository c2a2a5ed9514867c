/*
 * Turns the purchase order's phase reference into a typed allocation reference: Up renames the ID
 * column, adds a type column and tags existing links as 'phase', while Down reverses both steps.
 */
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace CytaVex.Migrations;

/// <inheritdoc />
[DbContext(typeof(PlatformDbContext))]
[Migration("20260920165148_PurchaseOrderAllocation")]
public partial class PurchaseOrderAllocation : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Renaming keeps the stored IDs in place, which the backfill below depends on.
        migrationBuilder.RenameColumn(
            name: "ConstructionPhaseId",
            schema: "purchases",
            table: "PurchaseOrders",
            newName: "AllocationId");

        // Nullable, so existing rows accept it without a default.
        migrationBuilder.AddColumn<string>(
            name: "AllocationType",
            schema: "purchases",
            table: "PurchaseOrders",
            type: "nvarchar(50)",
            maxLength: 50,
            nullable: true);

        // Runs after the rename, so it filters on AllocationId; rows without an ID keep a null
        // type.
        migrationBuilder.Sql(@"
                UPDATE purchases.PurchaseOrders
                SET AllocationType = 'phase'
                WHERE AllocationId IS NOT NULL;");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Rolling back discards every stored type value, while the IDs survive through the rename
        // below.
        migrationBuilder.DropColumn(
            name: "AllocationType",
            schema: "purchases",
            table: "PurchaseOrders");

        migrationBuilder.RenameColumn(
            name: "AllocationId",
            schema: "purchases",
            table: "PurchaseOrders",
            newName: "ConstructionPhaseId");
    }
}
