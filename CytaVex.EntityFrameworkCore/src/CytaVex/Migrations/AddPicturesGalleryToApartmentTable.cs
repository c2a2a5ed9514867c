/*
 * Links rows in file.Files to apartments in projects.Apartments by adding a nullable ApartmentId
 * column, an index on it and a cascading foreign key; Down undoes these in reverse order.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;

#nullable disable

namespace CytaVex.Migrations
{
    [DbContext(typeof(CytaVex.EntityFrameworkCore.PlatformDbContext))]
    [Migration("20250618075445_AddPicturesGalleryToApartmentTable")]
    public partial class AddPicturesGalleryToApartmentTable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable so existing file rows, which have no apartment, remain valid; a null value
            // means the file is not tied to any apartment.
            migrationBuilder.AddColumn<Guid>(
                name: "ApartmentId",
                schema: "file",
                table: "Files",
                type: "uniqueidentifier",
                nullable: true);

            // Speeds up lookups of an apartment's files and the cascade check when an apartment is
            // deleted.
            migrationBuilder.CreateIndex(
                name: "IX_Files_ApartmentId",
                schema: "file",
                table: "Files",
                column: "ApartmentId");

            // Deleting an apartment also deletes every file row pointing to it; rows with null
            // ApartmentId are untouched.
            migrationBuilder.AddForeignKey(
                name: "FK_Files_Apartments_ApartmentId",
                schema: "file",
                table: "Files",
                column: "ApartmentId",
                principalSchema: "projects",
                principalTable: "Apartments",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropped first because the column cannot be removed while a constraint references it.
            migrationBuilder.DropForeignKey(
                name: "FK_Files_Apartments_ApartmentId",
                schema: "file",
                table: "Files");

            migrationBuilder.DropIndex(
                name: "IX_Files_ApartmentId",
                schema: "file",
                table: "Files");

            // Any stored apartment links are lost when the column is dropped.
            migrationBuilder.DropColumn(
                name: "ApartmentId",
                schema: "file",
                table: "Files");
        }
    }
}
