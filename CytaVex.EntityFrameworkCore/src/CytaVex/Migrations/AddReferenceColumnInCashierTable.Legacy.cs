/*
 * Adds a nullable Reference text column to the cashiers.Cashier table, and Down removes it so the
 * schema can be rolled back.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using cytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

#nullable disable

namespace cytaVex.Migrations
{
    /// <inheritdoc />
    public partial class AddReferenceColumnInCashierTable : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows can take the new column without a default value.
            migrationBuilder.AddColumn<string>(
                name: "Reference",
                table: "Cashier",
                type: "nvarchar(max)",
                schema: "cashiers",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column loses any Reference values stored after Up ran.
            migrationBuilder.DropColumn(
                name: "Reference",
                table: "Cashier",
                schema: "cashiers");
        }
    }
}
