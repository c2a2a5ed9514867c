/*
 * Rolls back this migration by dropping the TimeEntries and TimeSheetLocks tables from the
 * chantier schema.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class TimeSheets : Migration
    {

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // EF Core runs these drops in the listed order, so TimeEntries is removed before
            // TimeSheetLocks.
            migrationBuilder.DropTable(
                name: "TimeEntries",
                schema: "chantier");

            // The schema name must match where the table lives.
            migrationBuilder.DropTable(
                name: "TimeSheetLocks",
                schema: "chantier");
        }
    }
}
