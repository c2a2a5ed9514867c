/*
 * Adds two nullable columns to the ai.ChatEntries table in Up and drops them again in Down, so the
 * migration can be rolled back.
 */
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260911135314_ChatEntryActions")]
    public partial class ChatEntryActions : Migration
    {

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Unbounded text column. Because it is nullable, existing rows get null and need no
            // default value.
            migrationBuilder.AddColumn<string>(
                name: "ActionJson",
                table: "ChatEntries",
                type: "nvarchar(max)",
                schema: "ai",
                nullable: true);
            // Stored as nvarchar(260), so the database limits values to 260 characters. Existing
            // rows are left null.
            migrationBuilder.AddColumn<string>(
                name: "AttachmentName",
                table: "ChatEntries",
                type: "nvarchar(260)",
                maxLength: 260,
                schema: "ai",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back drops these columns and loses any data already written to them.
            migrationBuilder.DropColumn(
                name: "ActionJson",
                table: "ChatEntries",
                schema: "ai");
            migrationBuilder.DropColumn(
                name: "AttachmentName",
                table: "ChatEntries",
                schema: "ai");
        }
    }
}
