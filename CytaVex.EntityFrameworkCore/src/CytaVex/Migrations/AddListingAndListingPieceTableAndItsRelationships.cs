/*
 * Reverts the listings schema on the database. It first removes the two foreign keys from
 * file.Files, then drops the ListingPieces and Listings tables in the listings schema, and finally
 * removes the Files indexes and columns that held those links.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class AddListingAndListingPieceTableAndItsRelationships : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Both foreign keys from Files go first, because a table cannot be dropped while a
            // constraint still references it.
            migrationBuilder.DropForeignKey(
                name: "FK_Files_ListingPieces_ListingPieceId",
                schema: "file",
                table: "Files");

            migrationBuilder.DropForeignKey(
                name: "FK_Files_Listings_ListingId",
                schema: "file",
                table: "Files");

            migrationBuilder.DropTable(
                name: "ListingPieces",
                schema: "listings");

            migrationBuilder.DropTable(
                name: "Listings",
                schema: "listings");

            // The indexes on ListingId and ListingPieceId are removed before their columns, since
            // some providers refuse to drop an indexed column.
            migrationBuilder.DropIndex(
                name: "IX_Files_ListingId",
                schema: "file",
                table: "Files");

            migrationBuilder.DropIndex(
                name: "IX_Files_ListingPieceId",
                schema: "file",
                table: "Files");

            // Dropping these two columns leaves Files without any link to listings or listing
            // pieces.
            migrationBuilder.DropColumn(
                name: "ListingId",
                schema: "file",
                table: "Files");

            migrationBuilder.DropColumn(
                name: "ListingPieceId",
                schema: "file",
                table: "Files");
        }
    }
}
