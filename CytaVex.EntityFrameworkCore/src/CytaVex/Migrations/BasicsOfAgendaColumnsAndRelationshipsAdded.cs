/*
 * Reshapes the Agenda table in the agendas schema so that a row can be linked to one client or one
 * project. Up renames three columns, adds five new ones, and then builds indexes and foreign keys
 * on the new client and project columns. Down reverses these steps in dependency order:
 * constraints and indexes go before the columns they cover, and the original column names come
 * back last. The column types and bracketed index filters are SQL Server syntax.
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
    [Migration("20250711073708_BasicsOfAgendaColumnsAndRelationshipsAdded")]
    public partial class BasicsOfAgendaColumnsAndRelationshipsAdded : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // A rename keeps the stored data, so existing Status values become EntityType values
            // without any conversion.
            migrationBuilder.RenameColumn(
                name: "Status",
                table: "Agenda",
                newName: "EntityType",
                schema: "agendas");

            migrationBuilder.RenameColumn(
                name: "End",
                table: "Agenda",
                newName: "EndTime",
                schema: "agendas");

            migrationBuilder.RenameColumn(
                name: "Begin",
                table: "Agenda",
                newName: "BeginTime",
                schema: "agendas");

            // The default of 0 fills this column on rows that already exist. A non-nullable column
            // added without a default would fail on a table that already has rows.
            migrationBuilder.AddColumn<int>(
                name: "AgendaType",
                table: "Agenda",
                type: "int",
                nullable: false,
                defaultValue: 0,
                schema: "agendas");

            // Nullable, so existing rows stay valid with no client, and null means the row has no
            // client link.
            migrationBuilder.AddColumn<Guid>(
                name: "ClientId",
                table: "Agenda",
                type: "uniqueidentifier",
                nullable: true,
                schema: "agendas");

            migrationBuilder.AddColumn<string>(
                name: "Description",
                table: "Agenda",
                type: "nvarchar(max)",
                nullable: true,
                schema: "agendas");

            // No index or foreign key is created for EntityId, so the database does not check what
            // it refers to.
            migrationBuilder.AddColumn<Guid>(
                name: "EntityId",
                table: "Agenda",
                type: "uniqueidentifier",
                nullable: true,
                schema: "agendas");

            migrationBuilder.AddColumn<Guid>(
                name: "ProjectId",
                table: "Agenda",
                type: "uniqueidentifier",
                nullable: true,
                schema: "agendas");

            // The filter leaves nulls out of the unique index. Any number of rows can have no
            // client, but a given client id can appear on at most one row. For example, two rows
            // with null ClientId are accepted, while two rows with the same non-null ClientId are
            // rejected.
            migrationBuilder.CreateIndex(
                name: "IX_Agenda_ClientId",
                table: "Agenda",
                column: "ClientId",
                schema: "agendas",
                unique: true,
                filter: "[ClientId] IS NOT NULL");

            // Same rule for projects: at most one agenda row per non-null ProjectId.
            migrationBuilder.CreateIndex(
                name: "IX_Agenda_ProjectId",
                table: "Agenda",
                column: "ProjectId",
                schema: "agendas",
                unique: true,
                filter: "[ProjectId] IS NOT NULL");

            // The principal table lives in the clients schema. With cascade, deleting a client
            // also deletes its linked agenda row.
            migrationBuilder.AddForeignKey(
                name: "FK_Agenda_Client_ClientId",
                table: "Agenda",
                column: "ClientId",
                principalTable: "Client",
                schema: "agendas",
                principalSchema: "clients",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // Deleting a row in projects.Projects likewise deletes the agenda row that references
            // it.
            migrationBuilder.AddForeignKey(
                name: "FK_Agenda_Projects_ProjectId",
                table: "Agenda",
                column: "ProjectId",
                principalTable: "Projects",
                schema: "agendas",
                principalSchema: "projects",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Foreign keys are dropped first because SQL Server will not drop a column that a
            // constraint still references.
            migrationBuilder.DropForeignKey(
                name: "FK_Agenda_Client_ClientId",
                table: "Agenda",
                schema: "agendas");

            migrationBuilder.DropForeignKey(
                name: "FK_Agenda_Projects_ProjectId",
                table: "Agenda",
                schema: "agendas");

            // Indexes must also be removed before their columns can be dropped.
            migrationBuilder.DropIndex(
                name: "IX_Agenda_ClientId",
                table: "Agenda",
                schema: "agendas");

            migrationBuilder.DropIndex(
                name: "IX_Agenda_ProjectId",
                table: "Agenda",
                schema: "agendas");

            // Dropping these columns discards their values, so a rollback loses any data stored in
            // them since Up ran.
            migrationBuilder.DropColumn(
                name: "AgendaType",
                table: "Agenda",
                schema: "agendas");

            migrationBuilder.DropColumn(
                name: "ClientId",
                table: "Agenda",
                schema: "agendas");

            migrationBuilder.DropColumn(
                name: "Description",
                table: "Agenda",
                schema: "agendas");

            migrationBuilder.DropColumn(
                name: "EntityId",
                table: "Agenda",
                schema: "agendas");

            migrationBuilder.DropColumn(
                name: "ProjectId",
                table: "Agenda",
                schema: "agendas");

            // The renames run last and keep the data, returning EntityType, EndTime and BeginTime
            // to their earlier names.
            migrationBuilder.RenameColumn(
                name: "EntityType",
                table: "Agenda",
                newName: "Status",
                schema: "agendas");

            migrationBuilder.RenameColumn(
                name: "EndTime",
                table: "Agenda",
                newName: "End",
                schema: "agendas");

            migrationBuilder.RenameColumn(
                name: "BeginTime",
                table: "Agenda",
                newName: "Begin",
                schema: "agendas");
        }
    }
}
