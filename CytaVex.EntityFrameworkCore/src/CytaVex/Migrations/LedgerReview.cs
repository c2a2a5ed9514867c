/*
 * Reverts this migration by dropping the ReviewDismissals and ReviewPolicies tables from the acc
 * schema, dismissals first.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    public partial class LedgerReview : Migration
    {
    /// <summary>
    /// EF Core runs Down when the database is rolled back past this migration.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropTable(name: "ReviewDismissals", schema: "acc");
        migrationBuilder.DropTable(name: "ReviewPolicies", schema: "acc");
    }
    }
}
