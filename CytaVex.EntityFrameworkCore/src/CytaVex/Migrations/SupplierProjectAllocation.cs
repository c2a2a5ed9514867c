/*
 * Adds two nullable columns, AllocationId and AllocationType, to the suppliers.SupplierProjects
 * table in Up, and drops them again in Down so the migration can be rolled back. The attributes
 * bind it to PlatformDbContext under the given migration id.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260920173745_SupplierProjectAllocation")]
    public class SupplierProjectAllocation : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so rows that already exist get NULL and need no default value.
            migrationBuilder.AddColumn<Guid>(
                name: "AllocationId",
                schema: "suppliers",
                table: "SupplierProjects",
                type: "uniqueidentifier",
                nullable: true);

            // The 50-character limit is set both in the column type and in maxLength.
            migrationBuilder.AddColumn<string>(
                name: "AllocationType",
                schema: "suppliers",
                table: "SupplierProjects",
                type: "nvarchar(50)",
                maxLength: 50,
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any values stored in it since Up ran.
            migrationBuilder.DropColumn(
                name: "AllocationId",
                schema: "suppliers",
                table: "SupplierProjects");

            // With both columns gone, the table is back to its shape before Up.
            migrationBuilder.DropColumn(
                name: "AllocationType",
                schema: "suppliers",
                table: "SupplierProjects");
        }
    }
}
