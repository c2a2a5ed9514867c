using System;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20251108084323_AddRentFromAndToDateToListingTable")]
    public partial class AddRentFromAndToDateToListingTable : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows get NULL here, so the column can be added to a table that already has
            // data without a default value.
            migrationBuilder.AddColumn<DateTime>(
                name: "RentFromDate",
                table: "Listings",
                type: "datetime2",
                schema: "listings",
                nullable: true);

            // The database puts no constraint between this column and RentFromDate, so it does not
            // check their order.
            migrationBuilder.AddColumn<DateTime>(
                name: "RentToDate",
                table: "Listings",
                type: "datetime2",
                schema: "listings",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any dates already stored in it.
            migrationBuilder.DropColumn(
                name: "RentFromDate",
                table: "Listings",
                schema: "listings");

            // Down drops exactly the two columns Up added, so rolling back returns the table to
            // its earlier shape.
            migrationBuilder.DropColumn(
                name: "RentToDate",
                table: "Listings",
                schema: "listings");
        }
    }
}
