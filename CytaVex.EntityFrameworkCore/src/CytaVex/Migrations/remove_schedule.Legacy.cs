/*
 * An Entity Framework Core migration that removes the Cashier table's link to ScheduleApartment in
 * the cashiers schema. Up drops the foreign key, then its index, then the column. Down rebuilds
 * them in the opposite order, so each piece exists before anything that depends on it.
 */
using System;
using cytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace cytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(cytaVexDbContext))]
    [Migration("20250103120549_remove_schedule")]
    public partial class remove_schedule : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The constraint goes first because the column cannot be dropped while a foreign key
            // still references it.
            migrationBuilder.DropForeignKey(
                name: "FK_Cashier_ScheduleApartment_ScheduleAppartmentId",
                table: "Cashier",
                schema: "cashiers");

            migrationBuilder.DropIndex(
                name: "IX_Cashier_ScheduleAppartmentId",
                table: "Cashier",
                schema: "cashiers");

            // Stored values are lost here, and Down cannot bring them back.
            migrationBuilder.DropColumn(
                name: "ScheduleAppartmentId",
                table: "Cashier",
                schema: "cashiers");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so it can be re-added to rows that no longer have a value.
            migrationBuilder.AddColumn<Guid>(
                name: "ScheduleAppartmentId",
                table: "Cashier",
                type: "uniqueidentifier",
                schema: "cashiers",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_Cashier_ScheduleAppartmentId",
                table: "Cashier",
                column: "ScheduleAppartmentId",
                schema: "cashiers");

            // The principal table lives in the clients schema, not in cashiers.
            migrationBuilder.AddForeignKey(
                name: "FK_Cashier_ScheduleApartment_ScheduleAppartmentId",
                table: "Cashier",
                column: "ScheduleAppartmentId",
                principalTable: "ScheduleApartment",
                schema: "cashiers",
                principalSchema: "clients",
                principalColumn: "Id");
        }
    }
}
