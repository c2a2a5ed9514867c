/*
 * Reverses this migration by dropping the ConstructionTasks table and then the ConstructionPhases
 * table, both in the chantier schema.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations {
    /// <inheritdoc />
    public partial class AddConstructionTasks : Migration {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder) {
            // Rolling back keeps no data, so every row in both tables is lost.
            migrationBuilder.DropTable(schema: "chantier", name: "ConstructionTasks");

            migrationBuilder.DropTable(schema: "chantier", name: "ConstructionPhases");
        }
    }
}
