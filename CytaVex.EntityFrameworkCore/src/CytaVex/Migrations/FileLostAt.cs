/*
 * Adds a nullable datetime2 LostAt column to the file.Files table for PlatformDbContext, and drops
 * it again on rollback.
 */
#nullable disable

using System;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260912122512_FileLostAt")]
    public partial class FileLostAt : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Being nullable, existing rows need no default and keep LostAt null after the
            // upgrade.
            migrationBuilder.AddColumn<DateTime>(
                name: "LostAt",
                schema: "file",
                table: "Files",
                type: "datetime2",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored LostAt value; reapplying Up restores only
            // an empty column.
            migrationBuilder.DropColumn(
                name: "LostAt",
                schema: "file",
                table: "Files");
        }
    }
}
