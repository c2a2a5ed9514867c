/*
 * An Entity Framework Core migration that reshapes suppliers.SupplierProjects. Up removes the
 * Amount column and makes CashierId both uniquely indexed and cascade-deleted from
 * cashiers.Cashier. Down restores the column, a plain index and a foreign key with no delete
 * action. Both directions run in the same order: drop the foreign key, change the index and
 * column, then add the foreign key back.
 */
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20250501142422_FixSupplierProjectTable")]
    public partial class FixSupplierProjectTable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_SupplierProjects_Cashier_CashierId",
                table: "SupplierProjects",
                schema: "suppliers");

            migrationBuilder.DropIndex(
                name: "IX_SupplierProjects_CashierId",
                table: "SupplierProjects",
                schema: "suppliers");

            // Dropping the column discards its stored values, and Down cannot bring them back.
            migrationBuilder.DropColumn(
                name: "Amount",
                table: "SupplierProjects",
                schema: "suppliers");

            // The filter leaves null CashierId rows out of the uniqueness check, so many projects
            // may have no cashier but each cashier can have at most one. Creating the index fails
            // if existing rows already share a CashierId.
            migrationBuilder.CreateIndex(
                name: "IX_SupplierProjects_CashierId",
                schema: "suppliers",
                table: "SupplierProjects",
                column: "CashierId",
                unique: true,
                filter: "[CashierId] IS NOT NULL");

            // With Cascade, deleting a Cashier row also deletes the SupplierProjects row that
            // references it.
            migrationBuilder.AddForeignKey(
                name: "FK_SupplierProjects_Cashier_CashierId",
                schema: "suppliers",
                table: "SupplierProjects",
                column: "CashierId",
                principalSchema: "cashiers",
                principalTable: "Cashier",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_SupplierProjects_Cashier_CashierId",
                table: "SupplierProjects",
                schema: "suppliers");

            migrationBuilder.DropIndex(
                name: "IX_SupplierProjects_CashierId",
                table: "SupplierProjects",
                schema: "suppliers");

            // The column returns as nullable, so existing rows get null rather than their old
            // amounts.
            migrationBuilder.AddColumn<decimal>(
                name: "Amount",
                table: "SupplierProjects",
                schema: "suppliers",
                type: "decimal(18,2)",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_SupplierProjects_CashierId",
                schema: "suppliers",
                table: "SupplierProjects",
                column: "CashierId");

            // No onDelete is given, so this uses the builder's default of NoAction instead of Up's
            // cascade.
            migrationBuilder.AddForeignKey(
                name: "FK_SupplierProjects_Cashier_CashierId",
                schema: "suppliers",
                table: "SupplierProjects",
                column: "CashierId",
                principalSchema: "cashiers",
                principalTable: "Cashier",
                principalColumn: "Id");
        }
    }
}
