/*
 * An Entity Framework Core migration for PlatformDbContext whose rollback removes the CashCount
 * table.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations
{
    [DbContext(typeof(EntityFrameworkCore.PlatformDbContext))]
    [Migration("20260809091256_AddCashCountHistory")]
    public partial class AddCashCountHistory : Migration
    {
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The second argument is the schema, so this drops cashiers.CashCount along with every
            // row stored in it.
            migrationBuilder.DropTable("CashCount", "cashiers");
        }
    }
}
