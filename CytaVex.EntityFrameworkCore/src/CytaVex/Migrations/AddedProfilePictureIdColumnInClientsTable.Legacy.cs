/*
 * Adds a nullable GUID column, ProfilePictureId, to the Client table in the clients schema, and
 * removes it again on rollback; EF Core runs migrations in the order of the timestamp in the
 * Migration attribute.
 */
using System;
using cytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace cytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(cytaVexDbContext))]
    [Migration("20241203103046_AddedProfilePictureIdColumnInClientsTable")]
    public partial class AddedProfilePictureIdColumnInClientsTable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows get NULL and no default value is needed.
            migrationBuilder.AddColumn<Guid>(
                name: "ProfilePictureId",
                schema: "clients",
                table: "Client",
                type: "uniqueidentifier",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any stored picture ids.
            migrationBuilder.DropColumn(
                name: "ProfilePictureId",
                schema: "clients",
                table: "Client");
        }
    }
}
