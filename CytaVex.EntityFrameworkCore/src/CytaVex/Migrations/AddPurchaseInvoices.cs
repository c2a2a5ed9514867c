/*
 * Adds three columns to the acc.Invoices table in Up and drops the same three in Down, so applying
 * and then reverting leaves the table's columns as they were.
 */
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional
#pragma warning disable IDE0002, IDE0008, IDE2000, RCS1249

using System;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations;

[DbContext(typeof(PlatformDbContext))]
[Migration("20260809093749_AddPurchaseInvoices")]
public partial class AddPurchaseInvoices : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The default of 0 fills existing rows, which lets SQL Server add a non-nullable column to
        // a table that already has data.
        migrationBuilder.AddColumn<int>(
            name: "Direction",
            table: "Invoices",
            type: "int",
            nullable: false,
            defaultValue: 0,
            schema: "acc");

        // Nullable, so existing rows get null; no foreign key or index is created here.
        migrationBuilder.AddColumn<Guid>(
            name: "SupplierId",
            table: "Invoices",
            type: "uniqueidentifier",
            nullable: true,
            schema: "acc");

        // nvarchar(max) puts no length limit on the value.
        migrationBuilder.AddColumn<string>(
            name: "SupplierReference",
            table: "Invoices",
            type: "nvarchar(max)",
            nullable: true,
            schema: "acc");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping columns discards whatever values they hold.
        migrationBuilder.DropColumn(
            name: "Direction",
            table: "Invoices",
            schema: "acc");

        migrationBuilder.DropColumn(
            name: "SupplierId",
            table: "Invoices",
            schema: "acc");

        migrationBuilder.DropColumn(
            name: "SupplierReference",
            table: "Invoices",
            schema: "acc");
    }
}
