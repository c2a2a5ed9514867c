/*
 * Adds four columns to the crm.PartyInteractions table when the migration is applied, and drops
 * the same four when it is rolled back, so Down undoes exactly what Up adds. The DbContext
 * attribute ties the migration to PlatformDbContext. The Migration attribute's identifier sets
 * where it falls in the applied-migration order.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(CytaVex.EntityFrameworkCore.PlatformDbContext))]
    [Migration("20260807232808_AddInteractionPropertyLink")]
    public partial class AddInteractionPropertyLink : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // This column is nullable, so rows that already exist get NULL here and need no
            // backfill.
            migrationBuilder.AddColumn<Guid>(
                name: "PropertyId",
                schema: "crm",
                table: "PartyInteractions",
                type: "uniqueidentifier",
                nullable: true
            );

            migrationBuilder.AddColumn<int>(
                name: "PropertyKind",
                schema: "crm",
                table: "PartyInteractions",
                type: "int",
                nullable: true
            );

            migrationBuilder.AddColumn<string>(
                name: "PropertyName",
                schema: "crm",
                table: "PartyInteractions",
                type: "nvarchar(max)",
                nullable: true
            );

            // This column is non-nullable, so the default of 0 is what fills every existing row
            // and lets them meet the NOT NULL rule as the column is added.
            migrationBuilder.AddColumn<int>(
                name: "ViewingFeedback",
                schema: "crm",
                table: "PartyInteractions",
                type: "int",
                nullable: false,
                defaultValue: 0
            );
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards any values stored in these columns since Up ran. Reapplying Up
            // afterwards brings back NULLs and 0, not the earlier data.
            migrationBuilder.DropColumn(name: "PropertyId", schema: "crm", table: "PartyInteractions");

            migrationBuilder.DropColumn(
                name: "PropertyKind",
                schema: "crm",
                table: "PartyInteractions"
            );

            migrationBuilder.DropColumn(
                name: "PropertyName",
                schema: "crm",
                table: "PartyInteractions"
            );

            migrationBuilder.DropColumn(
                name: "ViewingFeedback",
                schema: "crm",
                table: "PartyInteractions"
            );
        }
    }
}
