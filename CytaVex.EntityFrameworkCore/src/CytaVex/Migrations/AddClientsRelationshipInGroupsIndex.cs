/*
 * An Entity Framework Core migration that indexes the GroupId column of the clients.Client table,
 * with Down undoing Up.
 */
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;

#nullable disable

namespace CytaVex.Migrations
{
	[DbContext(typeof(CytaVex.EntityFrameworkCore.PlatformDbContext))]
    [Migration("20241204183817_AddClientsRelationshipInGroupsIndex")]
    public partial class AddClientsRelationshipInGroupsIndex : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
           // The name, schema and table here must match the DropIndex call in Down, because
           // rollback finds the index only by them.
           migrationBuilder.CreateIndex(
                    name: "IX_Client_GroupId",
                    schema: "clients",
                    table: "Client",
                    column: "GroupId");

        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Drops the index that Up created.
            migrationBuilder.DropIndex(
                name: "IX_Client_GroupId",
                schema: "clients",
                table: "Client");
        }
    }
}
