/*
 * Reverts this Entity Framework Core migration by dropping the ListingRateSeasons table from the
 * listings schema.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class AddListingRateSeasons : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The schema is named explicitly; leaving it out would target the database's default
            // schema instead of listings.
            migrationBuilder.DropTable(
                name: "ListingRateSeasons",
                schema: "listings");
        }
    }
}
