/*
 * Rolls back this migration by dropping the ScheduleParking and SchedulePremise tables from the
 * clients schema.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations;

public partial class Schedules : Migration
{
	protected override void Down(MigrationBuilder migrationBuilder)
	{
		migrationBuilder.DropTable("ScheduleParking", "clients");
		migrationBuilder.DropTable("SchedulePremise", "clients");
	}
}
