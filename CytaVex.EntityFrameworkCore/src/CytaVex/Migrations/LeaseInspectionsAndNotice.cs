/*
 * Undoes a schema change by dropping two lease inspection tables and removing two notice columns
 * from the Leases table.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations
{
    public partial class LeaseInspectionsAndNotice : Migration
    {
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(name: "LeaseInspectionRooms");
            migrationBuilder.DropTable(name: "LeaseInspections");
            // Unlike the tables above, which are dropped without a schema argument, these columns
            // are addressed in the rentals schema.
            migrationBuilder.DropColumn(name: "NoticeEffectiveAt", schema: "rentals", table: "Leases");
            migrationBuilder.DropColumn(name: "NoticeReceivedAt", schema: "rentals", table: "Leases");
        }
    }
}
