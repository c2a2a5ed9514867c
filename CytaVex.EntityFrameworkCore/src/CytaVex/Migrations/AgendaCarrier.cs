/*
 * Moves agenda rows in the agendas schema to a carrier reference. Up adds nullable CarrierId and
 * CarrierType columns, fills them from ProjectId and swaps the CompanyId index for one led by
 * CompanyId that also covers both carrier columns. Down drops the index and the columns, then
 * restores the single CompanyId index.
 */
using System;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260817161514_AgendaCarrier")]
    public partial class AgendaCarrier : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The composite index created at the end still leads with CompanyId, so it can serve
            // the lookups this index served.
            migrationBuilder.DropIndex(
                name: "IX_Agenda_CompanyId",
                table: "Agenda",
                schema: "agendas");

            // Both new columns are nullable, so existing rows stay valid until the backfill runs,
            // and rows with no ProjectId stay null.
            migrationBuilder.AddColumn<Guid>(
                name: "CarrierId",
                table: "Agenda",
                type: "uniqueidentifier",
                nullable: true,
                schema: "agendas");

            migrationBuilder.AddColumn<string>(
                name: "CarrierType",
                table: "Agenda",
                type: "nvarchar(50)",
                maxLength: 50,
                nullable: true,
                schema: "agendas");

            // This runs after both columns exist. ProjectId is copied, not moved, and the
            // CarrierType IS NULL check keeps rows that already have a type unchanged.
            migrationBuilder.Sql(
                "UPDATE [agendas].[Agenda] SET [CarrierType] = 'promotion', [CarrierId] = [ProjectId] WHERE [ProjectId] IS NOT NULL AND [CarrierType] IS NULL;");

            migrationBuilder.CreateIndex(
                name: "IX_Agenda_CompanyId_CarrierType_CarrierId",
                table: "Agenda",
                columns: new[] { "CompanyId", "CarrierType", "CarrierId" },
                schema: "agendas");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index is dropped before its columns, since SQL Server refuses to drop a column
            // that an index still uses.
            migrationBuilder.DropIndex(
                name: "IX_Agenda_CompanyId_CarrierType_CarrierId",
                table: "Agenda",
                schema: "agendas");

            // Any carrier values are lost here. Only promotion rows can be rebuilt from ProjectId
            // by running Up again.
            migrationBuilder.DropColumn(
                name: "CarrierId",
                table: "Agenda",
                schema: "agendas");

            migrationBuilder.DropColumn(
                name: "CarrierType",
                table: "Agenda",
                schema: "agendas");

            migrationBuilder.CreateIndex(
                name: "IX_Agenda_CompanyId",
                table: "Agenda",
                column: "CompanyId",
                schema: "agendas");
        }
    }
}
