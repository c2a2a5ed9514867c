/*
 * Schema migration that adds a nullable datetime2 column, ApprovalValidUntil, to
 * financing.CreditFiles when applied, and removes it again when rolled back.
 */
using System;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations;

/// <inheritdoc />
/// Ajoute CreditFile.ApprovalValidUntil.
[DbContext(typeof(PlatformDbContext))]
[Migration("20260912134600_CreditApprovalValidUntil")]
public partial class CreditApprovalValidUntil : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The column is nullable, so existing rows need no default value and simply hold null
        // after it is added.
        migrationBuilder.AddColumn<DateTime>(
            name: "ApprovalValidUntil",
            table: "CreditFiles",
            type: "datetime2",
            nullable: true,
            schema: "financing");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping the column throws away every value stored in it, so a rollback loses that data.
        migrationBuilder.DropColumn(
            name: "ApprovalValidUntil",
            table: "CreditFiles",
            schema: "financing");
    }
}
