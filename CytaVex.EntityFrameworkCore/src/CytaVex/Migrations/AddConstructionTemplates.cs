/*
 * Rolls back the migration by dropping the ConstructionTemplatePhases table and then the
 * ConstructionTemplates table, both in the chantier schema.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    public partial class AddConstructionTemplates : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable("ConstructionTemplatePhases", "chantier");
            migrationBuilder.DropTable("ConstructionTemplates", "chantier");
        }
    }
}
