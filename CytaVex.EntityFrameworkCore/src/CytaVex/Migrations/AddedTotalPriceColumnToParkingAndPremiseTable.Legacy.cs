/*
 * Adds a required TotalPrice money column to the Parkings and Premises tables and rewrites a few
 * seeded values in AbpRolePermissions and Districts. Up applies these changes. Down drops both
 * columns and writes back the seed values that Up replaced, so each step in Up has a matching step
 * in Down.
 */
#pragma warning disable IDE0079, CS0105, CA1853, IDE0005, SA1636, SA1316, IDE1006, Abp0001, CA1012

using System;
using cytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace cytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(cytaVexDbContext))]
    [Migration("20250122122408_AddedTotalPriceColumnToParkingAndPremiseTable")]
    public partial class AddedTotalPriceColumnToParkingAndPremiseTable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is NOT NULL, so a default of 0 is needed for rows that already exist.
            // Without it, adding the column to a populated table would fail. decimal(18,2) allows
            // 18 digits with 2 after the point, for example 1234567890123456.78.
            migrationBuilder.AddColumn<decimal>(
                name: "TotalPrice",
                table: "Parkings",
                type: "decimal(18,2)",
                nullable: false,
                defaultValue: 0m);

            // Same column shape as on Parkings, so existing Premises rows also start with a
            // TotalPrice of 0.
            migrationBuilder.AddColumn<decimal>(
                name: "TotalPrice",
                table: "Premises",
                type: "decimal(18,2)",
                nullable: false,
                defaultValue: 0m);

            // These updates overwrite CreationTime on seeded permission rows 638 and 639, keyed by
            // Id. This keeps the stored seed data equal to the model's seed values.
            migrationBuilder.UpdateData(
                table: "AbpRolePermissions",
                keyColumn: "Id",
                keyValue: 638L,
                column: "CreationTime",
                value: new DateTime(2025, 1, 22, 12, 24, 8, 163, DateTimeKind.Utc).AddTicks(8535));

            migrationBuilder.UpdateData(
                table: "AbpRolePermissions",
                keyColumn: "Id",
                keyValue: 639L,
                column: "CreationTime",
                value: new DateTime(2025, 1, 22, 12, 24, 8, 163, DateTimeKind.Utc).AddTicks(8548));

            // Changes the seeded PostalCode of districts 1 and 8. Down writes the earlier codes
            // back.
            migrationBuilder.UpdateData(
                table: "Districts",
                keyColumn: "Id",
                keyValue: 1,
                column: "PostalCode",
                value: "0100");

            migrationBuilder.UpdateData(
                table: "Districts",
                keyColumn: "Id",
                keyValue: 8,
                column: "PostalCode",
                value: "42104");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any TotalPrice values stored since Up ran. Running Up
            // again resets every row to 0.
            migrationBuilder.DropColumn(
                name: "TotalPrice",
                table: "Parkings");

            migrationBuilder.DropColumn(
                name: "TotalPrice",
                table: "Premises");

            // Restores the CreationTime values that Up overwrote, so the permission seed rows
            // match their state before Up ran.
            migrationBuilder.UpdateData(
                table: "AbpRolePermissions",
                keyColumn: "Id",
                keyValue: 638L,
                column: "CreationTime",
                value: new DateTime(2025, 1, 22, 9, 48, 24, 823, DateTimeKind.Utc).AddTicks(259));

            migrationBuilder.UpdateData(
                table: "AbpRolePermissions",
                keyColumn: "Id",
                keyValue: 639L,
                column: "CreationTime",
                value: new DateTime(2025, 1, 22, 9, 48, 24, 823, DateTimeKind.Utc).AddTicks(272));

            // Puts back the district postal codes that Up replaced.
            migrationBuilder.UpdateData(
                table: "Districts",
                keyColumn: "Id",
                keyValue: 1,
                column: "PostalCode",
                value: "1010");

            migrationBuilder.UpdateData(
                table: "Districts",
                keyColumn: "Id",
                keyValue: 8,
                column: "PostalCode",
                value: "42103");
        }
    }
}
