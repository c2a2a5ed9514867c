/*
 * Extends the sav.Reserves table with eight columns and removes them again on rollback. The
 * attributes bind the migration to PlatformDbContext and give it the identifier EF Core records in
 * its history table once Up has run. Down is what EF Core runs when the database is reverted to
 * the previous migration. Up only adds columns and Down only drops those same columns, so the rest
 * of the table is left as it was.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using CytaVex.EntityFrameworkCore;

#nullable disable

namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260822203551_ReserveIntervention")]
    public partial class ReserveIntervention : Migration
    {
        /// <summary>
        /// Every column except ReplanCount is nullable, so rows already in the table receive NULL
        /// and the columns can be added without backfilling data.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The Guid columns map to SQL Server uniqueidentifier, and this migration creates no
            // foreign key or index for any of these id columns.
            migrationBuilder.AddColumn<Guid>(
                name: "AgendaEntryId",
                schema: "sav",
                table: "Reserves",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "AssignedSupplierId",
                schema: "sav",
                table: "Reserves",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "AssignedSupplierName",
                schema: "sav",
                table: "Reserves",
                type: "nvarchar(200)",
                maxLength: 200,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "AssignedTeam",
                schema: "sav",
                table: "Reserves",
                type: "nvarchar(200)",
                maxLength: 200,
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "CostPurchaseOrderId",
                schema: "sav",
                table: "Reserves",
                type: "uniqueidentifier",
                nullable: true);

            // The declared maxLength matches the nvarchar size, so the model and the schema agree
            // and text longer than 2000 characters will not fit.
            migrationBuilder.AddColumn<string>(
                name: "PlanHistory",
                schema: "sav",
                table: "Reserves",
                type: "nvarchar(2000)",
                maxLength: 2000,
                nullable: true);

            // decimal(18,2) holds 18 digits with 2 after the point, so the largest value it can
            // store is 9999999999999999.99.
            migrationBuilder.AddColumn<decimal>(
                name: "ProvisionalCost",
                schema: "sav",
                table: "Reserves",
                type: "decimal(18,2)",
                precision: 18,
                scale: 2,
                nullable: true);

            // A non-null column added to a table that already has rows needs a value for them, and
            // the default of 0 gives every existing reserve a count of zero.
            migrationBuilder.AddColumn<int>(
                name: "ReplanCount",
                schema: "sav",
                table: "Reserves",
                type: "int",
                nullable: false,
                defaultValue: 0);
        }

        /// <summary>
        /// Drops exactly the eight columns Up added, in the same order, and any values stored in
        /// them are lost; running Up again does not bring them back.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "AgendaEntryId",
                schema: "sav",
                table: "Reserves");

            migrationBuilder.DropColumn(
                name: "AssignedSupplierId",
                schema: "sav",
                table: "Reserves");

            migrationBuilder.DropColumn(
                name: "AssignedSupplierName",
                schema: "sav",
                table: "Reserves");

            migrationBuilder.DropColumn(
                name: "AssignedTeam",
                schema: "sav",
                table: "Reserves");

            migrationBuilder.DropColumn(
                name: "CostPurchaseOrderId",
                schema: "sav",
                table: "Reserves");

            migrationBuilder.DropColumn(
                name: "PlanHistory",
                schema: "sav",
                table: "Reserves");

            migrationBuilder.DropColumn(
                name: "ProvisionalCost",
                schema: "sav",
                table: "Reserves");

            migrationBuilder.DropColumn(
                name: "ReplanCount",
                schema: "sav",
                table: "Reserves");
        }
    }
}
