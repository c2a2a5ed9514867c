/*
 * Entity Framework Core migration that adds an index on the GroupId column of the clients.Client
 * table and drops it on rollback.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using cytaVex.EntityFrameworkCore;

namespace cytaVex.Migrations
{
    [DbContext(typeof(cytaVexDbContext))]
    [Migration("20241204183817_AddClientsRelationshipInGroupsIndex")]
    public partial class AddClientsRelationshipInGroupsIndex : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // No unique flag is set, so the index is non-unique and many clients can share one
            // GroupId.
            migrationBuilder.CreateIndex(
                name: "IX_Client_GroupId",
                schema: "clients",
                table: "Client",
                column: "GroupId");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The name and schema must match those in Up so rollback removes exactly that index.
            migrationBuilder.DropIndex(
                name: "IX_Client_GroupId",
                schema: "clients",
                table: "Client");
        }
    }
}
