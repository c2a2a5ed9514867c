/*
 * Links rows in the file schema's Files table to rows in the projects schema's Parkings and
 * Premises tables, each link backed by an index and a cascading foreign key. Up adds the two
 * columns, then their indexes, then the constraints that rely on both. Down undoes these steps
 * from the constraints back to the columns, because a column cannot be dropped while a foreign key
 * still refers to it.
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
    [Migration("20250618082543_AddPicturesGalleryToParkingAndPremiseTable")]
    public partial class AddPicturesGalleryToParkingAndPremiseTable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing Files rows need no value and a file may belong to neither
            // parent; nothing here stops a row from setting both columns.
            migrationBuilder.AddColumn<Guid>(
                name: "ParkingId",
                schema: "file",
                table: "Files",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "PremiseId",
                schema: "file",
                table: "Files",
                type: "uniqueidentifier",
                nullable: true);

            // Indexes the foreign key column so lookups of a parking's files, and the cascade
            // deletes below, need no full scan of Files.
            migrationBuilder.CreateIndex(
                name: "IX_Files_ParkingId",
                schema: "file",
                table: "Files",
                column: "ParkingId");

            migrationBuilder.CreateIndex(
                name: "IX_Files_PremiseId",
                schema: "file",
                table: "Files",
                column: "PremiseId");

            // Cascade means deleting a parking also deletes every Files row whose ParkingId points
            // to it.
            migrationBuilder.AddForeignKey(
                name: "FK_Files_Parkings_ParkingId",
                schema: "file",
                table: "Files",
                column: "ParkingId",
                principalSchema: "projects",
                principalTable: "Parkings",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // Same rule for premises: removing a premise removes its linked Files rows.
            migrationBuilder.AddForeignKey(
                name: "FK_Files_Premises_PremiseId",
                schema: "file",
                table: "Files",
                column: "PremiseId",
                principalSchema: "projects",
                principalTable: "Premises",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The constraints go first, since they depend on the indexed columns dropped
            // afterwards.
            migrationBuilder.DropForeignKey(
                name: "FK_Files_Parkings_ParkingId",
                schema: "file",
                table: "Files");

            migrationBuilder.DropForeignKey(
                name: "FK_Files_Premises_PremiseId",
                schema: "file",
                table: "Files");

            migrationBuilder.DropIndex(
                name: "IX_Files_ParkingId",
                schema: "file",
                table: "Files");

            migrationBuilder.DropIndex(
                name: "IX_Files_PremiseId",
                schema: "file",
                table: "Files");

            // Dropping the columns discards every stored parking and premise link, so a later Up
            // starts with all of them null.
            migrationBuilder.DropColumn(
                name: "ParkingId",
                schema: "file",
                table: "Files");

            migrationBuilder.DropColumn(
                name: "PremiseId",
                schema: "file",
                table: "Files");
        }
    }
}
