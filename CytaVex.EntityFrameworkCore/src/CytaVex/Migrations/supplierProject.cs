/*
 * Extends the supplier project table in the "suppliers" schema with an amount, a description, a
 * reference and an optional link to a row in the "file" schema's Files table. Up adds the four
 * columns, then indexes the link column, then adds the foreign key on it. Down undoes these steps
 * in reverse order, so it can restore the earlier schema after Up has run.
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
    [Migration("20250204144959_supplierProject")]
    public partial class supplierProject : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every new column is nullable, so rows that already exist get NULL and need no
            // default value. decimal(18,2) allows 16 digits before the point and 2 after it.
            migrationBuilder.AddColumn<decimal>(
                name: "Amount",
                schema: "suppliers",
                table: "SupplierProjects",
                type: "decimal(18,2)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Description",
                schema: "suppliers",
                table: "SupplierProjects",
                type: "nvarchar(max)",
                nullable: true);

            // FileId stays NULL for projects with no attached file, and the foreign key does not
            // require a value there.
            migrationBuilder.AddColumn<Guid>(
                name: "FileId",
                schema: "suppliers",
                table: "SupplierProjects",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Reference",
                schema: "suppliers",
                table: "SupplierProjects",
                type: "nvarchar(max)",
                nullable: true);

            // An index on the foreign key column keeps lookups of projects by file from scanning
            // the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_SupplierProjects_FileId",
                schema: "suppliers",
                table: "SupplierProjects",
                column: "FileId");

            // No onDelete action is given, so EF Core's default of no referential action applies
            // when a referenced Files row is deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_SupplierProjects_Files_FileId",
                schema: "suppliers",
                table: "SupplierProjects",
                column: "FileId",
                principalSchema: "file",
                principalTable: "Files",
                principalColumn: "Id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The foreign key is dropped first because the FileId column and its index cannot be
            // removed while the constraint still depends on them.
            migrationBuilder.DropForeignKey(
                name: "FK_SupplierProjects_Files_FileId",
                schema: "suppliers",
                table: "SupplierProjects");

            // The index is dropped before its FileId column is.
            migrationBuilder.DropIndex(
                name: "IX_SupplierProjects_FileId",
                schema: "suppliers",
                table: "SupplierProjects");

            migrationBuilder.DropColumn(
                name: "Amount",
                schema: "suppliers",
                table: "SupplierProjects");

            migrationBuilder.DropColumn(
                name: "Description",
                schema: "suppliers",
                table: "SupplierProjects");

            migrationBuilder.DropColumn(
                name: "FileId",
                schema: "suppliers",
                table: "SupplierProjects");

            // After these drops, the table has the same shape it had before Up ran.
            migrationBuilder.DropColumn(
                name: "Reference",
                schema: "suppliers",
                table: "SupplierProjects");
        }
    }
}
