/*
 * Adds three nullable pending-payment columns (amount, date, reference) to the
 * clients.ScheduleApartment table when the migration is applied, and drops the same three when it
 * is rolled back.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CytaVex.EntityFrameworkCore;

namespace CytaVex.Migrations
{
    #nullable disable
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20250501162212_AddedPendingPropertiesToScheduleApartmentTable")]
    public partial class AddedPendingPropertiesToScheduleApartmentTable : Migration
    {
        /// <summary>
        /// All three columns are nullable, so existing rows receive NULL and no default value is
        /// needed.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // decimal(18,2) keeps two fractional digits and at most 16 integer digits, so 1234.5
            // is stored as 1234.50.
            migrationBuilder.AddColumn<decimal>(
                name: "PendingAmount",
                schema: "clients",
                table: "ScheduleApartment",
                type: "decimal(18,2)",
                nullable: true);

            migrationBuilder.AddColumn<System.DateTime>(
                name: "PendingPaymentDate",
                schema: "clients",
                table: "ScheduleApartment",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "PendingReference",
                schema: "clients",
                table: "ScheduleApartment",
                type: "nvarchar(max)",
                nullable: true);
        }

        /// <summary>
        /// Reverses Up column by column; any values written to these columns are lost when they are
        /// dropped.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(name: "PendingAmount", schema: "clients", table: "ScheduleApartment");
            migrationBuilder.DropColumn(name: "PendingPaymentDate", schema: "clients", table: "ScheduleApartment");
            migrationBuilder.DropColumn(name: "PendingReference", schema: "clients", table: "ScheduleApartment");
        }
    }
}
