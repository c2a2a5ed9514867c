/*
 * An Entity Framework Core migration that removes the PropertyId and PropertyKind columns from the
 * acc.InvoiceLines table when applied, and adds them back as nullable columns when rolled back.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260903161251_BuryInvoiceLineProperty")]
    public partial class BuryInvoiceLineProperty : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping a column discards its stored values, and Down recreates both columns empty,
            // so rolling back does not bring the data back.
            migrationBuilder.DropColumn(
                name: "PropertyId",
                schema: "acc",
                table: "InvoiceLines");

            migrationBuilder.DropColumn(
                name: "PropertyKind",
                schema: "acc",
                table: "InvoiceLines");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Both columns come back nullable, so rows already in the table can take them without
            // a default value.
            migrationBuilder.AddColumn<Guid>(
                name: "PropertyId",
                schema: "acc",
                table: "InvoiceLines",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "PropertyKind",
                schema: "acc",
                table: "InvoiceLines",
                type: "int",
                nullable: true);
        }
    }
}
