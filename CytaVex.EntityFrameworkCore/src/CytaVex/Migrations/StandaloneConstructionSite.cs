/*
 * Reverts the migration by dropping the ConstructionSites table in the chantier schema, then the
 * SiteId columns and their indexes on tasks, phases and milestones.
 */
using Microsoft.EntityFrameworkCore.Migrations;
#nullable disable
namespace CytaVex.Migrations;

public partial class StandaloneConstructionSite : Migration
{
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropTable("ConstructionSites", "chantier");
        // Each index's name includes SiteId, so the indexes are removed before the SiteId columns
        // below are dropped.
        migrationBuilder.DropIndex("IX_ConstructionTasks_CompanyId_SiteId_Status", "ConstructionTasks", "chantier");
        migrationBuilder.DropIndex("IX_ConstructionPhases_CompanyId_SiteId", "ConstructionPhases", "chantier");
        migrationBuilder.DropIndex("IX_ConstructionMilestones_CompanyId_SiteId_PlannedDate", "ConstructionMilestones", "chantier");
        // Dropping SiteId discards any site values stored in these rows.
        migrationBuilder.DropColumn("SiteId", "ConstructionTasks", "chantier");
        migrationBuilder.DropColumn("SiteId", "ConstructionPhases", "chantier");
        migrationBuilder.DropColumn("SiteId", "ConstructionMilestones", "chantier");
    }
}
