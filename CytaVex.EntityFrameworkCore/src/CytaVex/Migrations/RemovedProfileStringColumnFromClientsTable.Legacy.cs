/*
 * Entity Framework Core migration for the cytaVex database context that removes the Profile column
 * from the Client table in the clients schema when applied, and adds it back when rolled back.
 */
using cytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace cytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(cytaVexDbContext))]
    [Migration("20241203120958_RemovedProfileStringColumnFromClientsTable")]
    public partial class RemovedProfileStringColumnFromClientsTable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Any values stored in Profile are discarded along with the column.
            migrationBuilder.DropColumn(
                name: "Profile",
                schema: "clients",
                table: "Client");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rollback restores only the schema: because the column is nullable with no default,
            // existing rows get NULL rather than their former values.
            migrationBuilder.AddColumn<string>(
                name: "Profile",
                schema: "clients",
                table: "Client",
                type: "nvarchar(max)",
                nullable: true);
        }
    }
}
