/*
 * Adds a nullable link from suppliers.SupplierProjects to cashiers.Cashier and three required
 * columns (Date, PaymentType, Status). Up adds the columns, then the index, then the foreign key.
 * Down undoes these steps in reverse order.
 */
using System;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;


#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20250212182541_SupplierPayments")]
    public partial class SupplierPayments : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
             // Nullable, so existing project rows take NULL and need no cashier.
             migrationBuilder.AddColumn<Guid>(
                name: "CashierId",
                table: "SupplierProjects",
                type: "uniqueidentifier",
                nullable: true,
                schema: "suppliers");

            // The column is non-nullable, so existing rows are filled with this default of
            // 0001-01-01 00:00.
            migrationBuilder.AddColumn<DateTime>(
                name: "Date",
                table: "SupplierProjects",
                type: "datetime2",
                nullable: false,
                defaultValue: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified),
                schema: "suppliers");

            // Existing rows get 0 here and in Status below.
            migrationBuilder.AddColumn<int>(
                name: "PaymentType",
                table: "SupplierProjects",
                type: "int",
                nullable: false,
                defaultValue: 0,
                schema: "suppliers");

            migrationBuilder.AddColumn<int>(
                name: "Status",
                table: "SupplierProjects",
                type: "int",
                nullable: false,
                defaultValue: 0,
                schema: "suppliers");

            // Indexes the foreign key column for lookups and joins from cashier to projects.
            migrationBuilder.CreateIndex(
                name: "IX_SupplierProjects_CashierId",
                table: "SupplierProjects",
                column: "CashierId",
                schema: "suppliers");

            // The constraint spans two schemas. With NoAction, the database rejects deleting a
            // Cashier that a project still references, instead of cascading or setting the column
            // to NULL.
            migrationBuilder.AddForeignKey(
                name: "FK_SupplierProjects_Cashier_CashierId",
                table: "SupplierProjects",
                column: "CashierId",
                principalTable: "Cashier",
                schema: "suppliers",
                principalSchema: "cashiers",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
           // The constraint goes first because SQL Server will not drop the index or column that
           // it depends on.
           migrationBuilder.DropForeignKey(
                name: "FK_SupplierProjects_Cashier_CashierId",
                table: "SupplierProjects",
                schema: "suppliers");

            migrationBuilder.DropIndex(
                name: "IX_SupplierProjects_CashierId",
                table: "SupplierProjects",
                schema: "suppliers");

            // Dropping these columns discards any data stored in them since Up ran.
            migrationBuilder.DropColumn(
                name: "CashierId",
                table: "SupplierProjects",
                schema: "suppliers");

            migrationBuilder.DropColumn(
                name: "Date",
                table: "SupplierProjects",
                schema: "suppliers");

            migrationBuilder.DropColumn(
                name: "PaymentType",
                table: "SupplierProjects",
                schema: "suppliers");

            migrationBuilder.DropColumn(
                name: "Status",
                table: "SupplierProjects",
                schema: "suppliers");
        }
    }
}
