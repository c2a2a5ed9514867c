/*
 * Rolling back this migration removes the Reserves table from the sav schema.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations;

public partial class SavReserves : Migration
{
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping the table also deletes every row stored in it.
        migrationBuilder.DropTable("Reserves", "sav");
    }
}
