/*
 * An Entity Framework Core migration for PlatformDbContext that adds two nullable integer columns,
 * NewStatus and PreviousStatus, to the clients.ClientInteractions table in Up, and drops both
 * again in Down to roll the schema back.
 */
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260807151926_AddInteractionStatusChange")]
    public partial class AddInteractionStatusChange : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so rows that already exist keep NULL here and need no
            // default value.
            migrationBuilder.AddColumn<int>(
                name: "NewStatus",
                schema: "clients",
                table: "ClientInteractions",
                type: "int",
                nullable: true);

            // This has the same nullable int shape as NewStatus, so existing rows also get NULL.
            migrationBuilder.AddColumn<int>(
                name: "PreviousStatus",
                schema: "clients",
                table: "ClientInteractions",
                type: "int",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column during a rollback discards any values already stored in it.
            migrationBuilder.DropColumn(
                name: "NewStatus",
                schema: "clients",
                table: "ClientInteractions");

            // This mirrors the second AddColumn in Up, leaving the table as it was before the
            // migration.
            migrationBuilder.DropColumn(
                name: "PreviousStatus",
                schema: "clients",
                table: "ClientInteractions");
        }
    }
}
