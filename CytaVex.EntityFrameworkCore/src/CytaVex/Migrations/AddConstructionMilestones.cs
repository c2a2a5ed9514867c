using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <summary>
    /// Adds the construction milestone table and the phase columns it
    /// relies on (per-phase planned start/end, weight and progress
    /// correction reason).
    /// </summary>
    public partial class AddConstructionMilestones : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the milestones table first removes any foreign key it may hold to
            // ConstructionPhases before that table's columns change, so the reversal does not
            // depend on constraint order.
            migrationBuilder.DropTable(
                name: "ConstructionMilestones",
                schema: "chantier");

            // Dropping these four phase columns discards their stored values; running Up again
            // re-adds them empty, not restored.
            migrationBuilder.DropColumn(
                name: "PlannedEnd",
                table: "ConstructionPhases",
                schema: "chantier");

            migrationBuilder.DropColumn(
                name: "PlannedStart",
                table: "ConstructionPhases",
                schema: "chantier");

            migrationBuilder.DropColumn(
                name: "ProgressCorrectionReason",
                table: "ConstructionPhases",
                schema: "chantier");

            migrationBuilder.DropColumn(
                name: "Weight",
                table: "ConstructionPhases",
                schema: "chantier");
        }
    }
}
