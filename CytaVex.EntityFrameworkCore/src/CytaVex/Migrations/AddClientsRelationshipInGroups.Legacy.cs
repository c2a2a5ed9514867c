/*
 * Migration that lets each client row point at a group through a nullable GroupId column on
 * clients.Client, linked by foreign key to clients.Groups.Id; Down undoes this in reverse order.
 */
using System;
using cytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace cytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(cytaVexDbContext))]
    [Migration("20241204160654_AddClientsRelationshipInGroups")]
    public partial class AddClientsRelationshipInGroups : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable so existing client rows stay valid without a group and so the SetNull
            // delete rule has a value to write.
            migrationBuilder.AddColumn<Guid>(
                name: "GroupId",
                schema: "clients",
                table: "Client",
                type: "uniqueidentifier",
                nullable: true);

            // With SetNull, deleting a group clears GroupId on its clients instead of deleting
            // those clients or blocking the delete.
            migrationBuilder.AddForeignKey(
                name: "FK_Client_Groups_GroupId",
                schema: "clients",
                table: "Client",
                column: "GroupId",
                principalSchema: "clients",
                principalTable: "Groups",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The constraint depends on the column, so it must be dropped before the column.
            migrationBuilder.DropForeignKey(
                name: "FK_Client_Groups_GroupId",
                schema: "clients",
                table: "Client");

            // Any group assignments stored in this column are lost on rollback.
            migrationBuilder.DropColumn(
                name: "GroupId",
                schema: "clients",
                table: "Client");
        }
    }
}
