/*
 * Adds two required payment-amount columns, RestOfPayment and TotalPaymentAmount, to the
 * projects.Parkings table for PlatformDbContext, and Down removes them again.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20250211110108_parkingpatments")]
    public partial class ParkingPayments : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows receive 0 from defaultValue, which lets the non-nullable column be
            // added to a table that already holds data.
            migrationBuilder.AddColumn<decimal>(
                name: "RestOfPayment",
                table: "Parkings",
                type: "decimal(18,2)",
                nullable: false,
                defaultValue: 0m,
                schema: "projects");

            // decimal(18,2) keeps 18 digits, two after the point, so the largest value is
            // 9999999999999999.99.
            migrationBuilder.AddColumn<decimal>(
                name: "TotalPaymentAmount",
                table: "Parkings",
                type: "decimal(18,2)",
                nullable: false,
                defaultValue: 0m,
                schema: "projects");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards any stored amounts, and reapplying Up brings the columns back
            // holding 0.
            migrationBuilder.DropColumn(
                name: "RestOfPayment",
                table: "Parkings",
                schema: "projects");

            // Each column is dropped on its own, with no link to the other.
            migrationBuilder.DropColumn(
                name: "TotalPaymentAmount",
                table: "Parkings",
                schema: "projects");
        }
    }
}
