/*
 * Makes the ClientId and ApartmentId columns of clients.ScheduleApartment optional and rebuilds
 * their foreign keys to match. Up drops both foreign keys, alters each uniqueidentifier column to
 * allow nulls, then recreates the keys against projects.Apartments and clients.Client with no
 * delete action. Down runs the same drop, alter and recreate sequence the other way, making both
 * columns required again and restoring cascade deletes. In both methods each constraint is dropped
 * before its column is altered and added back only afterwards.
 */
#nullable disable

using System;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20250117072225_ScheduleApartmentNullabilityFix")]
    public partial class ScheduleApartmentNullabilityFix : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // SQL Server will not alter a column that a foreign key constraint depends on, so both
            // keys must come off before the AlterColumn calls.
            migrationBuilder.DropForeignKey(
                name: "FK_ScheduleApartment_Apartments_ApartmentId",
                table: "ScheduleApartment",
                schema: "clients");

            migrationBuilder.DropForeignKey(
                name: "FK_ScheduleApartment_Client_ClientId",
                table: "ScheduleApartment",
                schema: "clients");

            // Only nullability changes here; the type stays uniqueidentifier, so values already
            // stored are kept as they are.
            migrationBuilder.AlterColumn<Guid>(
                name: "ClientId",
                table: "ScheduleApartment",
                type: "uniqueidentifier",
                schema: "clients",
                nullable: true,
                oldClrType: typeof(Guid),
                oldType: "uniqueidentifier");

            migrationBuilder.AlterColumn<Guid>(
                name: "ApartmentId",
                table: "ScheduleApartment",
                type: "uniqueidentifier",
                schema: "clients",
                nullable: true,
                oldClrType: typeof(Guid),
                oldType: "uniqueidentifier");

            // With onDelete left out, AddForeignKey uses ReferentialAction.NoAction, so the
            // database rejects deleting an Apartment that rows still point at instead of removing
            // those rows.
            migrationBuilder.AddForeignKey(
                name: "FK_ScheduleApartment_Apartments_ApartmentId",
                table: "ScheduleApartment",
                column: "ApartmentId",
                schema: "clients",
                principalSchema: "projects",
                principalTable: "Apartments",
                principalColumn: "Id");

            // The same applies to Client: the link becomes optional and deletes no longer cascade
            // into ScheduleApartment.
            migrationBuilder.AddForeignKey(
                name: "FK_ScheduleApartment_Client_ClientId",
                table: "ScheduleApartment",
                column: "ClientId",
                schema: "clients",
                principalSchema: "clients",
                principalTable: "Client",
                principalColumn: "Id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // As in Up, the constraints have to be removed before the columns can be altered.
            migrationBuilder.DropForeignKey(
                name: "FK_ScheduleApartment_Apartments_ApartmentId",
                table: "ScheduleApartment",
                schema: "clients");

            migrationBuilder.DropForeignKey(
                name: "FK_ScheduleApartment_Client_ClientId",
                table: "ScheduleApartment",
                schema: "clients");

            // Making the column non-null again needs a value for rows that now hold null; the SQL
            // Server provider writes defaultValue into those rows before applying NOT NULL.
            migrationBuilder.AlterColumn<Guid>(
                name: "ClientId",
                table: "ScheduleApartment",
                type: "uniqueidentifier",
                schema: "clients",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"),
                oldClrType: typeof(Guid),
                oldType: "uniqueidentifier",
                oldNullable: true);

            // ApartmentId goes through the same null-to-required change as ClientId, with the same
            // default filling rows that hold null.
            migrationBuilder.AlterColumn<Guid>(
                name: "ApartmentId",
                table: "ScheduleApartment",
                type: "uniqueidentifier",
                schema: "clients",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"),
                oldClrType: typeof(Guid),
                oldType: "uniqueidentifier",
                oldNullable: true);

            // Cascade is restored, so deleting an Apartment also deletes the ScheduleApartment
            // rows that reference it.
            migrationBuilder.AddForeignKey(
                name: "FK_ScheduleApartment_Apartments_ApartmentId",
                table: "ScheduleApartment",
                column: "ApartmentId",
                schema: "clients",
                principalSchema: "projects",
                principalTable: "Apartments",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // Likewise, deleting a Client again removes its ScheduleApartment rows.
            migrationBuilder.AddForeignKey(
                name: "FK_ScheduleApartment_Client_ClientId",
                table: "ScheduleApartment",
                column: "ClientId",
                schema: "clients",
                principalSchema: "clients",
                principalTable: "Client",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }
    }
}
