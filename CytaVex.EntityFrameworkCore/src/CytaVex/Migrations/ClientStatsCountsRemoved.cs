/*
 * Removes three integer count columns from the ClientStats table in the ClientStats schema when
 * applied, and adds them back when rolled back. Up and Down name the same table, schema and
 * columns, so each reverses the other's structure but not its data.
 */
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260922123656_ClientStatsCountsRemoved")]
    public partial class ClientStatsCountsRemoved : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping a column discards its stored values, so rolling back cannot bring the old
            // counts back.
            migrationBuilder.DropColumn(
                name: "AppartmentCount",
                table: "ClientStats",
                schema: "ClientStats");

            migrationBuilder.DropColumn(
                name: "LocauxCount",
                table: "ClientStats",
                schema: "ClientStats");

            migrationBuilder.DropColumn(
                name: "ParkingCount",
                table: "ClientStats",
                schema: "ClientStats");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The default of 0 is required because the column is non-nullable. Rows that already
            // exist when the column is re-added get 0 rather than their former count.
            migrationBuilder.AddColumn<int>(
                name: "AppartmentCount",
                table: "ClientStats",
                schema: "ClientStats",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "LocauxCount",
                table: "ClientStats",
                schema: "ClientStats",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // ParkingCount is restored with the same int, non-nullable, default-0 shape as the
            // other two columns.
            migrationBuilder.AddColumn<int>(
                name: "ParkingCount",
                table: "ClientStats",
                schema: "ClientStats",
                type: "int",
                nullable: false,
                defaultValue: 0);
        }
    }
}
