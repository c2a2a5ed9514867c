/*
 * Undoes the LeadScores migration by removing its table from the crm schema.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    public partial class LeadScores : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Any rows still stored in the table are lost along with it.
            migrationBuilder.DropTable(
                name: "LeadScores",
                schema: "crm");
        }
    }
}
