/*
 * Changes the agendas.Agenda table through an EF Core migration. Up adds six columns and a
 * composite index, and recreates the project foreign key so that deleting a project sets null
 * instead of cascading. Down undoes each step and restores cascade delete. The foreign key is
 * dropped first and re-added last in both directions, because that is how its delete behaviour is
 * changed.
 */
using System;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260911074609_AgendaStatusAndReminders")]
    public partial class AgendaStatusAndReminders : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The constraint name must match the one Down drops and re-adds, or the later
            // AddForeignKey would clash with an existing constraint.
            migrationBuilder.DropForeignKey(
                name: "FK_Agenda_Projects_ProjectId",
                schema: "agendas",
                table: "Agenda");

            // The new text columns are nullable, so existing rows need no value when they are
            // added.
            migrationBuilder.AddColumn<string>(
                name: "CarrierName",
                schema: "agendas",
                table: "Agenda",
                type: "nvarchar(200)",
                maxLength: 200,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Location",
                schema: "agendas",
                table: "Agenda",
                type: "nvarchar(200)",
                maxLength: 200,
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "ReminderMinutes",
                schema: "agendas",
                table: "Agenda",
                type: "int",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "ReminderSentAt",
                schema: "agendas",
                table: "Agenda",
                type: "datetime2",
                nullable: true);

            // Status is non-nullable, so defaultValue 0 fills every existing row. Without a
            // default, adding a NOT NULL column to a table that has rows would fail.
            migrationBuilder.AddColumn<int>(
                name: "Status",
                schema: "agendas",
                table: "Agenda",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<string>(
                name: "Title",
                schema: "agendas",
                table: "Agenda",
                type: "nvarchar(200)",
                maxLength: 200,
                nullable: true);

            // Columns are keyed in this order: CompanyId, then ReminderSentAt, then BeginTime. A
            // lookup that fixes the company and the sent state can therefore seek on the index and
            // read a BeginTime range.
            migrationBuilder.CreateIndex(
                name: "IX_Agenda_CompanyId_ReminderSentAt_BeginTime",
                schema: "agendas",
                table: "Agenda",
                columns: new[] { "CompanyId", "ReminderSentAt", "BeginTime" });

            // SetNull leaves agenda rows in place with ProjectId set to null when their project is
            // deleted. That requires ProjectId to be a nullable column.
            migrationBuilder.AddForeignKey(
                name: "FK_Agenda_Projects_ProjectId",
                schema: "agendas",
                table: "Agenda",
                column: "ProjectId",
                principalSchema: "projects",
                principalTable: "Projects",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The key is dropped here so it can be recreated with Cascade at the end of Down.
            migrationBuilder.DropForeignKey(
                name: "FK_Agenda_Projects_ProjectId",
                schema: "agendas",
                table: "Agenda");

            // The index covers ReminderSentAt, so it must be dropped before that column. SQL
            // Server refuses to drop a column an index depends on.
            migrationBuilder.DropIndex(
                name: "IX_Agenda_CompanyId_ReminderSentAt_BeginTime",
                schema: "agendas",
                table: "Agenda");

            migrationBuilder.DropColumn(
                name: "CarrierName",
                schema: "agendas",
                table: "Agenda");

            migrationBuilder.DropColumn(
                name: "Location",
                schema: "agendas",
                table: "Agenda");

            migrationBuilder.DropColumn(
                name: "ReminderMinutes",
                schema: "agendas",
                table: "Agenda");

            migrationBuilder.DropColumn(
                name: "ReminderSentAt",
                schema: "agendas",
                table: "Agenda");

            // Stored status values are lost here. Reapplying Up resets every row to 0.
            migrationBuilder.DropColumn(
                name: "Status",
                schema: "agendas",
                table: "Agenda");

            migrationBuilder.DropColumn(
                name: "Title",
                schema: "agendas",
                table: "Agenda");

            // This restores Cascade, so deleting a project again deletes its agenda rows.
            migrationBuilder.AddForeignKey(
                name: "FK_Agenda_Projects_ProjectId",
                schema: "agendas",
                table: "Agenda",
                column: "ProjectId",
                principalSchema: "projects",
                principalTable: "Projects",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }
    }
}
