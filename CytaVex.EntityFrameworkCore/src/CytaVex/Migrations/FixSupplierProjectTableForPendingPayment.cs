/*
 * Entity Framework Core migration bound to PlatformDbContext: Up adds a nullable PendingAmount
 * decimal column to suppliers.SupplierProjects, and Down removes it again.
 */
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations;

[DbContext(typeof(PlatformDbContext))]
[Migration("20250502120848_FixSupplierProjectTableForPendingPayment")]
/// <inheritdoc />
public partial class FixSupplierProjectTableForPendingPayment : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Nullable lets existing rows take null without a default value; decimal(18,2) holds up to
        // 16 integer digits and 2 decimal places.
        migrationBuilder.AddColumn<decimal>(
            name: "PendingAmount",
            schema: "suppliers",
            table: "SupplierProjects",
            type: "decimal(18,2)",
            nullable: true);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping the column loses every PendingAmount value stored since Up ran.
        migrationBuilder.DropColumn(
            name: "PendingAmount",
            schema: "suppliers",
            table: "SupplierProjects");
    }
}
