/*
 * Schema migration for PlatformDbContext that adds a ChequeReferences text column to the
 * SaleParkings, SaleApartments and SalePremises tables in Up, and removes it again in Down. Each
 * step touches a different table, so the order within each method does not affect the result.
 */
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20250204113122_AddChequeReferenceColumnInApartmentParkingAndPremiseTables")]
    public partial class AddChequeReferenceColumnInApartmentParkingAndPremiseTables : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so existing sale rows get null instead of needing a default
            // value. nvarchar(max) puts no fixed length limit on the text.
            migrationBuilder.AddColumn<string>(
                name: "ChequeReferences",
                table: "SaleParkings",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ChequeReferences",
                table: "SaleApartments",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ChequeReferences",
                table: "SalePremises",
                type: "nvarchar(max)",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any cheque references stored in it, and running Up
            // again restores only an empty column.
            migrationBuilder.DropColumn(
                name: "ChequeReferences",
                table: "SaleParkings");

            migrationBuilder.DropColumn(
                name: "ChequeReferences",
                table: "SaleApartments");

            migrationBuilder.DropColumn(
                name: "ChequeReferences",
                table: "SalePremises");
        }
    }
}
