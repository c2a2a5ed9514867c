/*
 * Rolls back the ListingMandate migration by dropping the ListingMandates table from the listings
 * schema.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using CytaVex.EntityFrameworkCore;

namespace CytaVex.Migrations
{
    public partial class ListingMandate : Migration
    {
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The schema is named explicitly, and dropping the table deletes all its rows.
            migrationBuilder.DropTable(name: "ListingMandates", schema: "listings");
        }
    }
}
