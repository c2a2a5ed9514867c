/*
 * An Entity Framework Core migration that adds an optional ExpiryDate column to the Files table in
 * the file schema, and removes it again on rollback.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations;

[DbContext(typeof(PlatformDbContext))]
[Migration("20260809101701_AddFileExpiryDate")]
public partial class AddFileExpiryDate : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Because the column is nullable, existing rows receive null and no default value is
        // needed.
        migrationBuilder.AddColumn<DateTime>(
            name: "ExpiryDate",
            table: "Files",
            type: "datetime2",
            schema: "file",
            nullable: true);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping the column on rollback discards any expiry dates stored since the upgrade.
        migrationBuilder.DropColumn(
            name: "ExpiryDate",
            table: "Files",
            schema: "file");
    }
}
