/*
 * Migration that adds a nullable GUID column, CashierId, to the clients.ScheduleApartment table on
 * upgrade and drops it again on rollback.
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
    [Migration("20250422061728_AddedCashierIdInScheduleApartmentTable")]
    public partial class AddedCashierIdInScheduleApartmentTable : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so rows that already exist take NULL and need no default value;
            // uniqueidentifier is SQL Server's GUID type.
            migrationBuilder.AddColumn<Guid>(
                name: "CashierId",
                schema: "clients",
                table: "ScheduleApartment",
                type: "uniqueidentifier",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards every CashierId value stored since Up ran.
            migrationBuilder.DropColumn(
                name: "CashierId",
                schema: "clients",
                table: "ScheduleApartment");
        }
    }
}
