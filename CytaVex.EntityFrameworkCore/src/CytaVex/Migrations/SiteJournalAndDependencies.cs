/*
 * Rolls back a schema change in the "chantier" schema: Down drops four tables, then removes three
 * dependency-override columns from ConstructionTasks, losing any data they hold.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    public partial class SiteJournalAndDependencies : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "PhasePhotos",
                schema: "chantier");

            migrationBuilder.DropTable(
                name: "SiteJournalLines",
                schema: "chantier");

            migrationBuilder.DropTable(
                name: "TaskDependencies",
                schema: "chantier");

            // SiteJournals goes after SiteJournalLines and PhasePhotos, so any foreign keys those
            // tables hold against it are already gone.
            migrationBuilder.DropTable(
                name: "SiteJournals",
                schema: "chantier");

            // Only the override columns are removed; ConstructionTasks itself and its other
            // columns stay.
            migrationBuilder.DropColumn(
                name: "DependencyOverrideAt",
                table: "ConstructionTasks",
                schema: "chantier");

            migrationBuilder.DropColumn(
                name: "DependencyOverrideBy",
                table: "ConstructionTasks",
                schema: "chantier");

            migrationBuilder.DropColumn(
                name: "DependencyOverrideReason",
                table: "ConstructionTasks",
                schema: "chantier");
        }
    }
}
