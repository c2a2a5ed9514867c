/*
 * Turns the unique indexes on Agenda's ClientId and ProjectId columns into non-unique ones, so
 * several agendas can share a client or project; Down puts the unique versions back.
 */
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20250714091057_FixProjectAndClientRelationshipInAgenda")]
    public partial class FixProjectAndClientRelationshipInAgenda : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each index is dropped before it is recreated so that the same index name can be
            // reused for the new definition.
            migrationBuilder.DropIndex(
                name: "IX_Agenda_ClientId",
                schema: "agendas",
                table: "Agenda");

            migrationBuilder.DropIndex(
                name: "IX_Agenda_ProjectId",
                schema: "agendas",
                table: "Agenda");

            // Without the unique flag, many rows may hold the same ClientId or ProjectId value.
            migrationBuilder.CreateIndex(
                name: "IX_Agenda_ClientId",
                schema: "agendas",
                table: "Agenda",
                column: "ClientId");

            migrationBuilder.CreateIndex(
                name: "IX_Agenda_ProjectId",
                schema: "agendas",
                table: "Agenda",
                column: "ProjectId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_Agenda_ClientId",
                schema: "agendas",
                table: "Agenda");

            migrationBuilder.DropIndex(
                name: "IX_Agenda_ProjectId",
                schema: "agendas",
                table: "Agenda");

            // Rolling back fails if rows now share a non-null ClientId or ProjectId, while the
            // filter leaves NULLs out of the index so any number of agendas can still have no
            // client.
            migrationBuilder.CreateIndex(
                name: "IX_Agenda_ClientId",
                schema: "agendas",
                table: "Agenda",
                column: "ClientId",
                unique: true,
                filter: "[ClientId] IS NOT NULL");

            migrationBuilder.CreateIndex(
                name: "IX_Agenda_ProjectId",
                schema: "agendas",
                table: "Agenda",
                column: "ProjectId",
                unique: true,
                filter: "[ProjectId] IS NOT NULL");
        }
    }
}
