/*
 * Rolls back the booking-table migration, as Entity Framework Core calls this class's Down when
 * reverting it.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260814171614_AddListingBookings")]
    public partial class AddListingBookings : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table discards all booking rows it holds; the listings schema itself
            // stays in place.
            migrationBuilder.DropTable(name: "ListingBookings", schema: "listings");
        }
    }
}
