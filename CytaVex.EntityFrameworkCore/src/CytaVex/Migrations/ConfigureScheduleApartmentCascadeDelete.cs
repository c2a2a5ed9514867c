/*
 * Migration that turns the ScheduleApartment-to-Cashier link into a one-to-one relationship whose
 * rows are deleted along with their cashier. Up swaps the plain CashierId index for a unique
 * filtered one and re-adds the foreign key with cascade delete. Down reverses both changes. In
 * each direction the key is dropped before the index and re-added only after the new index exists.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore;


#nullable disable

namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20250501125251_ConfigureScheduleApartmentCascadeDelete")]
    /// <inheritdoc />
    public partial class ConfigureScheduleApartmentCascadeDelete : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The foreign key is removed first so its index can be dropped and rebuilt without the
            // constraint in place.
            migrationBuilder.DropForeignKey(
                name: "FK_ScheduleApartment_Cashier_CashierId",
                schema: "clients",
                table: "ScheduleApartment");

            migrationBuilder.DropIndex(
                name: "IX_ScheduleApartment_CashierId",
                schema: "clients",
                table: "ScheduleApartment");

            // Uniqueness applies only to non-null values, so many rows may have CashierId NULL,
            // but two rows with CashierId 5 would be rejected.
            migrationBuilder.CreateIndex(
                name: "IX_ScheduleApartment_CashierId",
                schema: "clients",
                table: "ScheduleApartment",
                column: "CashierId",
                unique: true,
                filter: "[CashierId] IS NOT NULL");

            // Deleting a Cashier now also deletes the ScheduleApartment row that references it.
            migrationBuilder.AddForeignKey(
                name: "FK_ScheduleApartment_Cashier_CashierId",
                schema: "clients",
                table: "ScheduleApartment",
                column: "CashierId",
                principalSchema: "cashiers",
                principalTable: "Cashier",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Same drop order as in Up.
            migrationBuilder.DropForeignKey(
                name: "FK_ScheduleApartment_Cashier_CashierId",
                schema: "clients",
                table: "ScheduleApartment");

            migrationBuilder.DropIndex(
                name: "IX_ScheduleApartment_CashierId",
                schema: "clients",
                table: "ScheduleApartment");

            // Restores a non-unique index, so several rows may again share a cashier.
            migrationBuilder.CreateIndex(
                name: "IX_ScheduleApartment_CashierId",
                schema: "clients",
                table: "ScheduleApartment",
                column: "CashierId");

            // No onDelete is given, so the builder's default action replaces the cascade.
            migrationBuilder.AddForeignKey(
                name: "FK_ScheduleApartment_Cashier_CashierId",
                schema: "clients",
                table: "ScheduleApartment",
                column: "CashierId",
                principalSchema: "cashiers",
                principalTable: "Cashier",
                principalColumn: "Id");
        }
    }
}
