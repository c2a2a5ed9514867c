/*
 * Adds a nullable text column named Reference to the Cashier table in the cashiers schema, and
 * removes it on rollback; EF Core runs Up when applying and Down when reverting.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(EntityFrameworkCore.PlatformDbContext))]
    [Migration("20250204115318_AddReferenceColumnInCashierTable")]
    public partial class AddReferenceColumnInCashierTable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing Cashier rows need no value when the column appears;
            // nvarchar(max) sets no length limit.
            migrationBuilder.AddColumn<string>(
                name: "Reference",
                schema: "cashiers",
                table: "Cashier",
                type: "nvarchar(max)",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any Reference values stored since Up ran.
            migrationBuilder.DropColumn(
                name: "Reference",
                schema: "cashiers",
                table: "Cashier");
        }
    }
}
