/*
 * Links each client row to an optional group by adding a nullable GroupId column to clients.Client
 * with a foreign key to clients.Groups.Id; Down undoes both steps in reverse order.
 */
using System;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20241204160654_AddClientsRelationshipInGroups")]
    public partial class AddClientsRelationshipInGroups : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so existing clients start with no group, and the SetNull
            // delete rule below can clear it.
            migrationBuilder.AddColumn<Guid>(
                name: "GroupId",
                schema: "clients",
                table: "Client",
                type: "uniqueidentifier",
                nullable: true);

            // With SetNull, deleting a group leaves its clients in place and sets their GroupId to
            // NULL.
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
            // The foreign key depends on GroupId, so it is dropped before the column.
            migrationBuilder.DropForeignKey(
                name: "FK_Client_Groups_GroupId",
                schema: "clients",
                table: "Client");

            // Dropping the column discards every stored client-to-group link.
            migrationBuilder.DropColumn(
                name: "GroupId",
                schema: "clients",
                table: "Client");
        }
    }
}
