/*
 * Adds three nullable matching-preference columns to the clients.Client table in Up and drops the
 * same three in Down, so the two methods must stay mirror images. Because each added column allows
 * null, existing rows simply receive null and no default value is needed.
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
    [Migration("20260807160517_AddClientMatchingPreferences")]
    public partial class AddClientMatchingPreferences : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // On SQL Server, float is the double-precision type that matches the CLR double.
            migrationBuilder.AddColumn<double>(
                name: "MinSize",
                schema: "clients",
                table: "Client",
                type: "float",
                nullable: true);

            // This migration creates no foreign key or index for this column.
            migrationBuilder.AddColumn<Guid>(
                name: "PreferredProjectId",
                schema: "clients",
                table: "Client",
                type: "uniqueidentifier",
                nullable: true);

            // This is a plain int, and this migration adds no check constraint on its values.
            migrationBuilder.AddColumn<int>(
                name: "PreferredPropertyKind",
                schema: "clients",
                table: "Client",
                type: "int",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping these columns discards any preferences stored since Up ran, so rolling back
            // loses that data.
            migrationBuilder.DropColumn(
                name: "MinSize",
                schema: "clients",
                table: "Client");

            migrationBuilder.DropColumn(
                name: "PreferredProjectId",
                schema: "clients",
                table: "Client");

            migrationBuilder.DropColumn(
                name: "PreferredPropertyKind",
                schema: "clients",
                table: "Client");
        }
    }
}
