/*
 * Removes the nullable link from cashiers.Cashier to clients.ScheduleApartment. Up drops the
 * foreign key, then its index, then the column. Down rebuilds them in the reverse order, so each
 * piece exists before anything that depends on it.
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
    [Migration("20250103120549_remove_schedule")]
    public partial class remove_schedule : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The constraint and index go first because the database will not drop a column they
            // still depend on.
            migrationBuilder.DropForeignKey(
                name: "FK_Cashier_ScheduleApartment_ScheduleAppartmentId",
                schema: "cashiers",
                table: "Cashier");

            migrationBuilder.DropIndex(
                name: "IX_Cashier_ScheduleAppartmentId",
                schema: "cashiers",
                table: "Cashier");

            // Any stored apartment links are discarded here, and Down cannot bring them back.
            migrationBuilder.DropColumn(
                name: "ScheduleAppartmentId",
                schema: "cashiers",
                table: "Cashier");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The column is nullable so existing rows can take it without a default. After
            // rollback every cashier has a null link.
            migrationBuilder.AddColumn<Guid>(
                name: "ScheduleAppartmentId",
                schema: "cashiers",
                table: "Cashier",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_Cashier_ScheduleAppartmentId",
                schema: "cashiers",
                table: "Cashier",
                column: "ScheduleAppartmentId");

            // The key comes last because it needs the column, and it points across schemas into
            // clients.
            migrationBuilder.AddForeignKey(
                name: "FK_Cashier_ScheduleApartment_ScheduleAppartmentId",
                schema: "cashiers",
                table: "Cashier",
                column: "ScheduleAppartmentId",
                principalSchema: "clients",
                principalTable: "ScheduleApartment",
                principalColumn: "Id");
        }
    }
}
