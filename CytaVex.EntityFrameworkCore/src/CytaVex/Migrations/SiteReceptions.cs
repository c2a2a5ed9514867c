/*
 * Reverts the reception migration by dropping the Receptions, SitePvPoints and SitePvs tables from
 * the chantier schema.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable


namespace CytaVex.Migrations;

/// <summary>
/// PV de réception (chantier.Receptions, chantier.SitePvs,
/// chantier.SitePvPoints).
/// </summary>
public partial class SiteReceptions : Migration
{
    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // The drops run in this order, so a table that another table references by foreign key
        // must come after it in this list.
        migrationBuilder.DropTable(name: "Receptions", schema: "chantier");

        migrationBuilder.DropTable(name: "SitePvPoints", schema: "chantier");

        migrationBuilder.DropTable(name: "SitePvs", schema: "chantier");
    }
}
