/*
 * Adds a nullable ParentFileId GUID column to the Files table in the file schema, and removes it
 * again on rollback, so that Down exactly reverses Up.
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
    [Migration("20260911124040_FileVersions")]
    public partial class FileVersions : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable lets existing rows receive the column without a default value; they hold
            // NULL until set.
            migrationBuilder.AddColumn<Guid>(
                name: "ParentFileId",
                schema: "file",
                table: "Files",
                type: "uniqueidentifier",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Arguments are column, table, then schema; rolling back discards any stored
            // ParentFileId values.
            migrationBuilder.DropColumn("ParentFileId", "Files", "file");
        }
    }
}
