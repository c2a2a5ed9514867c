/*
 * Undoes this migration by dropping the ValidationRequests and ValidationRules tables from the app
 * schema.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class AddValidationEngine : Migration
    {

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The schema argument must stay "app", or the drop targets a same-named table in
            // another schema.
            migrationBuilder.DropTable(
                name: "ValidationRequests",
                schema: "app");

            migrationBuilder.DropTable(
                name: "ValidationRules",
                schema: "app");
        }
    }
}
