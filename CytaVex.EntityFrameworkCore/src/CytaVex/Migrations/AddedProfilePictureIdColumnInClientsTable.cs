/*
 * Adds a nullable GUID column, ProfilePictureId, to the clients.Client table when the migration is
 * applied, and drops it again when the migration is reverted.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20241203103046_AddedProfilePictureIdColumnInClientsTable")]
    public partial class AddedProfilePictureIdColumnInClientsTable : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is nullable, existing rows simply get NULL and need no default
            // value; uniqueidentifier is the SQL Server GUID type.
            migrationBuilder.AddColumn<Guid>(
                name: "ProfilePictureId",
                schema: "clients",
                table: "Client",
                type: "uniqueidentifier",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reverting deletes the column along with any IDs stored in it.
            migrationBuilder.DropColumn(
                name: "ProfilePictureId",
                schema: "clients",
                table: "Client");
        }
    }
}
