/*
 * Schema migration that lets each supplier project row point at a generic carrier given by a type
 * and an id, instead of only a project. Up makes ProjectId optional, adds the two carrier columns,
 * fills them from existing data and indexes the pair. Down undoes these steps in reverse order.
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
    [Migration("20260818075422_SupplierProjectCarrier")]
    public partial class SupplierProjectCarrier : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // ProjectId becomes nullable, so a row can carry a carrier without a project.
            migrationBuilder.AlterColumn<Guid>(
                name: "ProjectId",
                schema: "suppliers",
                table: "SupplierProjects",
                type: "uniqueidentifier",
                nullable: true,
                oldClrType: typeof(Guid),
                oldType: "uniqueidentifier");

            migrationBuilder.AddColumn<Guid>(
                name: "CarrierId",
                schema: "suppliers",
                table: "SupplierProjects",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "CarrierType",
                schema: "suppliers",
                table: "SupplierProjects",
                type: "nvarchar(50)",
                maxLength: 50,
                nullable: true);

            // Runs after both AddColumn calls because it writes to the new columns. A row with
            // ProjectId X and no CarrierType ends with CarrierType 'promotion' and CarrierId X.
            // Rows whose ProjectId is null keep null carrier columns.
            migrationBuilder.Sql(
                "UPDATE [suppliers].[SupplierProjects] SET [CarrierType] = 'promotion', [CarrierId] = [ProjectId] WHERE [ProjectId] IS NOT NULL AND [CarrierType] IS NULL;");

            // CarrierType comes first in the index, so lookups by type alone or by type and id can
            // use it.
            migrationBuilder.CreateIndex(
                name: "IX_SupplierProjects_CarrierType_CarrierId",
                schema: "suppliers",
                table: "SupplierProjects",
                columns: new[] { "CarrierType", "CarrierId" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index depends on both carrier columns, so it is dropped before them.
            migrationBuilder.DropIndex(
                name: "IX_SupplierProjects_CarrierType_CarrierId",
                schema: "suppliers",
                table: "SupplierProjects");

            migrationBuilder.DropColumn(
                name: "CarrierId",
                schema: "suppliers",
                table: "SupplierProjects");

            migrationBuilder.DropColumn(
                name: "CarrierType",
                schema: "suppliers",
                table: "SupplierProjects");

            // Runs last, after the carrier data is gone, and makes ProjectId non-nullable again.
            migrationBuilder.AlterColumn<Guid>(
                name: "ProjectId",
                schema: "suppliers",
                table: "SupplierProjects",
                type: "uniqueidentifier",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"),
                oldClrType: typeof(Guid),
                oldType: "uniqueidentifier",
                oldNullable: true);
        }
    }
}
