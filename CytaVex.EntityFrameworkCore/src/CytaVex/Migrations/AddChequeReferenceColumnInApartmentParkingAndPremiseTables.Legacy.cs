/*
 * An Entity Framework Core migration, tied to cytaVexDbContext by its attributes, that adds a
 * nullable ChequeReference text column to the SchedulePremise, ScheduleParking and
 * ScheduleApartment tables in the clients schema. Down removes the same three columns, so applying
 * and then reverting it leaves the schema as it was.
 */
using cytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace cytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(cytaVexDbContext))]
    [Migration("20250204113122_AddChequeReferenceColumnInApartmentParkingAndPremiseTables")]
    public partial class AddChequeReferenceColumnInApartmentParkingAndPremiseTables : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is nullable, rows that already exist get NULL, so no default
            // value is needed.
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

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards any cheque references stored in them; reverting cannot
            // recover that data.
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
