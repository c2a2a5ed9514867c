/*
 * Reverts this migration's schema change by dropping the ChatEntries and ChatSessions tables from
 * the "ai" schema.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace CytaVex.Migrations
{
    public partial class AiChatHistory : Migration
    {
        /// <summary>
        /// EF Core calls Down when this migration is rolled back.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(name: "ChatEntries", schema: "ai");
            migrationBuilder.DropTable(name: "ChatSessions", schema: "ai");
        }
    }
}
