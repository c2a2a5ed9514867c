/*
 * Adds two nullable columns to the purchases.SupplierPaymentDues table for PlatformDbContext, and
 * removes them on rollback. Up adds a GUID column and a text column of at most 50 characters. Down
 * drops both columns.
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
    [Migration("20260921071231_SupplierDueAllocation")]
    public partial class SupplierDueAllocation : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so rows already in the table get null here and no default value is needed.
            migrationBuilder.AddColumn<Guid>(
                name: "AllocationId",
                schema: "purchases",
                table: "SupplierPaymentDues",
                type: "uniqueidentifier",
                nullable: true);

            // The column type and maxLength both set the 50-character limit, so the model and the
            // database agree on it.
            migrationBuilder.AddColumn<string>(
                name: "AllocationType",
                schema: "purchases",
                table: "SupplierPaymentDues",
                type: "nvarchar(50)",
                maxLength: 50,
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reverses Up; dropping the columns discards any values stored in them.
            migrationBuilder.DropColumn(
                name: "AllocationId",
                schema: "purchases",
                table: "SupplierPaymentDues");

            migrationBuilder.DropColumn(
                name: "AllocationType",
                schema: "purchases",
                table: "SupplierPaymentDues");
        }
    }
}
