/*
 * Adds two nullable columns to the acc.FixedAssets table when the migration is applied and drops
 * both when it is reverted, so Down undoes exactly what Up does.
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
    [Migration("20260823195726_AssetDisposal")]
    public partial class AssetDisposal : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so rows already in the table get null instead of needing a default value.
            migrationBuilder.AddColumn<DateTime>(
                name: "DisposedAt",
                schema: "acc",
                table: "FixedAssets",
                type: "datetime2",
                nullable: true);

            // decimal(18,2) holds up to 16 integer digits and 2 decimal places, for example
            // 1234.56.
            migrationBuilder.AddColumn<decimal>(
                name: "SalePrice",
                schema: "acc",
                table: "FixedAssets",
                type: "decimal(18,2)",
                precision: 18,
                scale: 2,
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns deletes any values stored in them, so a rollback loses that
            // data.
            migrationBuilder.DropColumn(
                name: "DisposedAt",
                schema: "acc",
                table: "FixedAssets");

            migrationBuilder.DropColumn(
                name: "SalePrice",
                schema: "acc",
                table: "FixedAssets");
        }
    }
}
