/*
 * Adds three nullable revocation columns (reason, time, actor) to the legal.FgcmpiOverrides table,
 * and Down drops the same three columns again.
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
    [Migration("20260904080038_FgcmpiOverrideRevocation")]
    public partial class FgcmpiOverrideRevocation : Migration
    {
        /// <summary>
        /// All three columns are nullable, so existing rows stay valid without defaults and simply
        /// read as not revoked until values are written.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The maxLength argument mirrors the nvarchar(500) column type.
            migrationBuilder.AddColumn<string>(
                name: "RevokeReason",
                schema: "legal",
                table: "FgcmpiOverrides",
                type: "nvarchar(500)",
                maxLength: 500,
                nullable: true);

            // datetime2 stores no offset, so the time is kept exactly as the application supplies
            // it.
            migrationBuilder.AddColumn<DateTime>(
                name: "RevokedAt",
                schema: "legal",
                table: "FgcmpiOverrides",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "RevokedBy",
                schema: "legal",
                table: "FgcmpiOverrides",
                type: "nvarchar(100)",
                maxLength: 100,
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards any revocation data already stored in these columns.
            migrationBuilder.DropColumn(name: "RevokeReason", schema: "legal", table: "FgcmpiOverrides");
            migrationBuilder.DropColumn(name: "RevokedAt", schema: "legal", table: "FgcmpiOverrides");
            migrationBuilder.DropColumn(name: "RevokedBy", schema: "legal", table: "FgcmpiOverrides");
        }
    }
}
