/*
 * Adds an optional cashier reference to booking rows when the migration is applied, and removes it
 * again when it is rolled back.
 */
using System;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260815002432_BookingCashierLink")]
    public partial class BookingCashierLink : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing bookings keep a null value and no default is needed when the
            // column is added.
            migrationBuilder.AddColumn<Guid>(
                name: "CashierId",
                schema: "listings",
                table: "ListingBookings",
                type: "uniqueidentifier",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any cashier identifiers already stored in it.
            migrationBuilder.DropColumn(
                name: "CashierId",
                schema: "listings",
                table: "ListingBookings");
        }
    }
}
