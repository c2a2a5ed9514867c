/*
 * An EF Core migration for PlatformDbContext that removes the Profile column from the
 * clients.Client table and, on rollback, adds it back as a nullable nvarchar(max) string column.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CytaVex.EntityFrameworkCore;

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20241203120958_RemovedProfileStringColumnFromClientsTable")]
    public partial class RemovedProfileStringColumnFromClientsTable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards the values stored in it for every row.
            migrationBuilder.DropColumn(
                name: "Profile",
                schema: "clients",
                table: "Client");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The column is nullable so existing rows can take it without a default, so
            // rolled-back rows hold null rather than their former values.
            migrationBuilder.AddColumn<string>(
                name: "Profile",
                schema: "clients",
                table: "Client",
                type: "nvarchar(max)",
                nullable: true);
        }
    }
}
