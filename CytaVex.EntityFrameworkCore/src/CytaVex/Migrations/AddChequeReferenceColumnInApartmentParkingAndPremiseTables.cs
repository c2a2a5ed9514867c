/*
 * Adds a nullable, unbounded text column named ChequeReference to the SchedulePremise,
 * ScheduleParking and ScheduleApartment tables in the clients schema, and drops it again on
 * rollback. EF Core runs Up when migrating forward past this migration and Down when reverting
 * below it, and the two methods mirror each other table for table.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    [DbContext(typeof( PlatformDbContext))]
    [Migration("20250204113122_AddChequeReferenceColumnInApartmentParkingAndPremiseTables")]
    public partial class AddChequeReferenceColumnInApartmentParkingAndPremiseTables : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable with no default, so existing rows simply hold NULL.
            migrationBuilder.AddColumn<string>(
                name: "ChequeReference",
                schema: "clients",
                table: "SchedulePremise",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ChequeReference",
                schema: "clients",
                table: "ScheduleParking",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ChequeReference",
                schema: "clients",
                table: "ScheduleApartment",
                type: "nvarchar(max)",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any cheque references stored since Up ran. The three
            // drops are independent, so their order does not matter.
            migrationBuilder.DropColumn(
                name: "ChequeReference",
                schema: "clients",
                table: "SchedulePremise");

            migrationBuilder.DropColumn(
                name: "ChequeReference",
                schema: "clients",
                table: "ScheduleParking");

            migrationBuilder.DropColumn(
                name: "ChequeReference",
                schema: "clients",
                table: "ScheduleApartment");
        }
    }
}
