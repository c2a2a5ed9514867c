/*
 * Adds a required Priority and an optional UserId assignee to Crm_FollowUps, indexing UserId and
 * linking it to Users.Id; Down undoes these steps in reverse order, removing the constraint and
 * index before the columns they depend on.
 */
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260807190107_AddFollowUpAssigneeAndPriority")]
    public partial class AddFollowUpAssigneeAndPriority : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows receive 1, which lets the column be added as NOT NULL to a table that
            // may already hold data.
            migrationBuilder.AddColumn<int>(
                name: "Priority",
                table: "Crm_FollowUps",
                type: "int",
                nullable: false,
                defaultValue: 1);

            // Nullable, so existing follow-ups start with no assignee and need no default.
            migrationBuilder.AddColumn<long>(
                name: "UserId",
                table: "Crm_FollowUps",
                type: "bigint",
                nullable: true);

            // Created before the foreign key is added on the same column.
            migrationBuilder.CreateIndex(
                name: "IX_Crm_FollowUps_UserId",
                table: "Crm_FollowUps",
                column: "UserId");

            // Restrict blocks deleting a Users row while any follow-up still references
            // it. UserId stays nullable so a task can have no assignee.
            migrationBuilder.AddForeignKey(
                name: "FK_Crm_FollowUps_Users_UserId",
                table: "Crm_FollowUps",
                column: "UserId",
                principalTable: "Users",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The constraint goes first because it references UserId, which is dropped below.
            migrationBuilder.DropForeignKey(
                name: "FK_Crm_FollowUps_Users_UserId",
                table: "Crm_FollowUps");

            // Removed before UserId, the column it covers.
            migrationBuilder.DropIndex(
                name: "IX_Crm_FollowUps_UserId",
                table: "Crm_FollowUps");

            migrationBuilder.DropColumn(
                name: "Priority",
                table: "Crm_FollowUps");

            migrationBuilder.DropColumn(
                name: "UserId",
                table: "Crm_FollowUps");
        }
    }
}
