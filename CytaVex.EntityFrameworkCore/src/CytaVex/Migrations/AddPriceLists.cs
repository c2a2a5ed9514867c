/*
 * Undoes the price-list schema change: Down drops the PriceListLines, RoleDiscountCaps and
 * PriceLists tables from the sales schema, in that order.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations;

/// <inheritdoc />
public partial class AddPriceLists : Migration
{
    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropTable(
            name: "PriceListLines",
            schema: "sales");

        migrationBuilder.DropTable(
            name: "RoleDiscountCaps",
            schema: "sales");

        // PriceLists is dropped last, once both other tables are already gone.
        migrationBuilder.DropTable(
            name: "PriceLists",
            schema: "sales");
    }
}
