/*
 * Schema migration that EF Core applies through Up and reverts through Down; Down drops the same
 * two columns that Up adds, so rolling back restores the earlier table shape.
 */
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <summary>
    /// Adds <c>FollowUpAssignedToUserId</c> (assignee of a CRM follow-up)
    /// and <c>FollowUpPriority</c> on <c>crm.PartyInteractions</c>.
    /// <c>FollowUpAssignedToUserId</c> is a plain nullable bigint column;
    /// <c>FollowUpPriority</c> is a non-nullable int that defaults to <c>0</c>.
    /// </summary>
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260807190107_AddFollowUpAssigneeAndPriority")]
    public partial class AddFollowUpAssigneeAndPriority : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is nullable, existing rows need no default and read as NULL after
            // the migration.
            migrationBuilder.AddColumn<long>(
                name: "FollowUpAssignedToUserId",
                schema: "crm",
                table: "PartyInteractions",
                type: "bigint",
                nullable: true);

            // The default is needed because a non-nullable column is added to a table that may
            // already hold rows, so each existing row gets 0.
            migrationBuilder.AddColumn<int>(
                name: "FollowUpPriority",
                schema: "crm",
                table: "PartyInteractions",
                type: "int",
                nullable: false,
                defaultValue: 0);
        }

        /// <summary>
        /// Dropping the columns discards any assignee and priority values stored since Up ran.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(name: "FollowUpAssignedToUserId", schema: "crm", table: "PartyInteractions");
            migrationBuilder.DropColumn(name: "FollowUpPriority", schema: "crm", table: "PartyInteractions");
        }
    }
}
