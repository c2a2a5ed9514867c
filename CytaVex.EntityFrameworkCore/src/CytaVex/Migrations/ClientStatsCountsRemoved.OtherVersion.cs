/*
 * EF Core migration that drops the nullable Guid column ResPartnerId from
 * CytaVex_DefiscalizationCases on Up and adds it back on Down.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using System;
using Microsoft.EntityFrameworkCore;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260922123656_ClientStatsCountsRemoved")]
    /// <inheritdoc />
    public partial class ClientStatsCountsRemoved : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping the column deletes every value stored in it, and rolling back through Down
            // cannot restore those values.
            migrationBuilder.DropColumn(
                name: "ResPartnerId",
                table: "CytaVex_DefiscalizationCases");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The column is re-added as nullable, so existing rows need no default and every row
            // gets null.
            migrationBuilder.AddColumn<Guid>(
                name: "ResPartnerId",
                table: "CytaVex_DefiscalizationCases",
                type: "uniqueidentifier",
                nullable: true);
        }
    }
}
