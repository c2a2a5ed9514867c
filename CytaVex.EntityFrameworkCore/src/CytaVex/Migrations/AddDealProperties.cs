/*
 * Rolls back an Entity Framework Core migration by dropping the DealProperties table from the crm
 * schema.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class AddDealProperties : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table deletes every row stored in it, so rolling back loses that data.
            migrationBuilder.DropTable(
                name: "DealProperties",
                schema: "crm");
        }
    }
}
