/*
 * Rolls back this migration by removing the CompanyDocument table from the print schema.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class CompanyDocuments : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table deletes every stored row, so rolling back loses existing company
            // document data.
            migrationBuilder.DropTable(
                name: "CompanyDocument",
                schema: "print");
        }
    }
}
