using System;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace CytaVex.Migrations
{
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20250502114955_FixSchedulePremiseTableForPendingPayment")]
    public partial class FixSchedulePremiseTableForPendingPayment : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<decimal>(
                name: "PendingAmount",
                schema: "clients",
                table: "SchedulePremise",
                type: "decimal(18,2)",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "PendingPaymentDate",
                schema: "clients",
                table: "SchedulePremise",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "PendingReference",
                schema: "clients",
                table: "SchedulePremise",
                type: "nvarchar(max)",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "PendingAmount",
                schema: "clients",
                table: "SchedulePremise");

            migrationBuilder.DropColumn(
                name: "PendingPaymentDate",
                schema: "clients",
                table: "SchedulePremise");

            migrationBuilder.DropColumn(
                name: "PendingReference",
                schema: "clients",
                table: "SchedulePremise");
        }
    }
}
