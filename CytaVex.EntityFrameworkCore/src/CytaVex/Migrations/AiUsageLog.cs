/*
 * Entity Framework Core migration whose rollback step removes the UsageLog table from the ai
 * schema.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class AiUsageLog : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table discards every stored row, so rolling back loses all logged data.
            migrationBuilder.DropTable(
                name: "UsageLog",
                schema: "ai");
        }
    }
}
