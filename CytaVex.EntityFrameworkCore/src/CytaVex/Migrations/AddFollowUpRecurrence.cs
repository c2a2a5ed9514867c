/*
 * Adds a required int column FollowUpRecurrence to crm.PartyInteractions and drops it on rollback;
 * the attributes bind this migration to PlatformDbContext for EF Core tooling.
 */
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260807221529_AddFollowUpRecurrence")]
    public partial class AddFollowUpRecurrence : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Rows already in the table get 0, because a NOT NULL column needs a default before it
            // can be added to a populated table.
            migrationBuilder.AddColumn<int>(
                name: "FollowUpRecurrence",
                schema: "crm",
                table: "PartyInteractions",
                type: "int",
                nullable: false,
                defaultValue: 0);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Any stored recurrence values are lost here; running Up again recreates the column
            // with 0 in every row.
            migrationBuilder.DropColumn(
                name: "FollowUpRecurrence",
                schema: "crm",
                table: "PartyInteractions");
        }
    }
}
