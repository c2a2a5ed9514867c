/*
 * Undoes an Entity Framework Core migration by removing the Mortgages table from the legal schema.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace CytaVex.Migrations
{
    public partial class Mortgages : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also deletes every row stored in it.
            migrationBuilder.DropTable(
                name: "Mortgages",
                schema: "legal");
        }
    }
}
