/*
 * Adds five nullable columns to the Files table in the file schema: one datetime2 timestamp and
 * four nvarchar(max) text columns. Down drops the same five columns, returning the table to its
 * earlier shape.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace CytaVex.Migrations;

/// <inheritdoc />
[DbContext(typeof(PlatformDbContext))]
[Migration("20260921135251_DocumentAiReading")]
public partial class DocumentAiReading : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // All five columns are nullable, so existing rows get NULL and need no default value.
        migrationBuilder.AddColumn<DateTime>("AiReadAt", "Files", "datetime2", schema: "file", nullable: true);
        // nvarchar(max) sets no length limit on the stored text.
        migrationBuilder.AddColumn<string>("AiReadFailure", "Files", "nvarchar(max)", schema: "file", nullable: true);
        migrationBuilder.AddColumn<string>("AiReadModel", "Files", "nvarchar(max)", schema: "file", nullable: true);
        migrationBuilder.AddColumn<string>("AiReadSummary", "Files", "nvarchar(max)", schema: "file", nullable: true);
        migrationBuilder.AddColumn<string>("AiReadText", "Files", "nvarchar(max)", schema: "file", nullable: true);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping these columns discards any values already written to them, so rolling back
        // loses that data.
        migrationBuilder.DropColumn("AiReadAt", "Files", "file");
        migrationBuilder.DropColumn("AiReadFailure", "Files", "file");
        migrationBuilder.DropColumn("AiReadModel", "Files", "file");
        migrationBuilder.DropColumn("AiReadSummary", "Files", "file");
        migrationBuilder.DropColumn("AiReadText", "Files", "file");
    }
}
