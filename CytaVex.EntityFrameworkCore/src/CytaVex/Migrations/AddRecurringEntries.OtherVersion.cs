/*
 * Reverses the recurring entries migration by dropping the RecurringEntries table from the acc
 * schema when this migration is rolled back.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class AddRecurringEntries : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also deletes every row it holds.
            migrationBuilder.DropTable(
                name: "RecurringEntries",
                schema: "acc");
        }
    }
}
