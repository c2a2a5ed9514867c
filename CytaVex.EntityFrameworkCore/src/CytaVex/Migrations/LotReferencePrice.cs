/*
 * Adds nullable pricing columns to three tables in the "projects" schema and removes them again on
 * rollback: a reference price per parking on Projects, and a reference price plus a percentage on
 * both Premises and Parkings. Down drops exactly the five columns Up creates, so the names, schema
 * and tables in the two methods must stay in step.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(CytaVex.EntityFrameworkCore.PlatformDbContext))]
    [Migration("20260912112303_LotReferencePrice")]
    public partial class LotReferencePrice : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every added column is nullable, so existing rows receive NULL and the migration
            // needs no default value or data backfill.
            migrationBuilder.AddColumn<decimal>(
                name: "ReferencePriceByParking",
                schema: "projects",
                table: "Projects",
                type: "decimal(18,2)",
                precision: 18,
                scale: 2,
                nullable: true);

            // "float" with no size is an 8-byte floating-point type in SQL Server, which matches
            // the C# double given as the type argument.
            migrationBuilder.AddColumn<double>(
                name: "NegociationPercentage",
                schema: "projects",
                table: "Premises",
                type: "float",
                nullable: true);

            migrationBuilder.AddColumn<decimal>(
                name: "ReferencePrice",
                schema: "projects",
                table: "Premises",
                type: "decimal(18,2)",
                precision: 18,
                scale: 2,
                nullable: true);

            migrationBuilder.AddColumn<double>(
                name: "NegociationPercentage",
                schema: "projects",
                table: "Parkings",
                type: "float",
                nullable: true);

            migrationBuilder.AddColumn<decimal>(
                name: "ReferencePrice",
                schema: "projects",
                table: "Parkings",
                type: "decimal(18,2)",
                precision: 18,
                scale: 2,
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // None of these columns depend on one another, so the drops would work in any order.
            migrationBuilder.DropColumn(
                name: "ReferencePriceByParking",
                schema: "projects",
                table: "Projects");

            migrationBuilder.DropColumn(
                name: "NegociationPercentage",
                schema: "projects",
                table: "Premises");

            migrationBuilder.DropColumn(
                name: "ReferencePrice",
                schema: "projects",
                table: "Premises");

            migrationBuilder.DropColumn(
                name: "NegociationPercentage",
                schema: "projects",
                table: "Parkings");

            migrationBuilder.DropColumn(
                name: "ReferencePrice",
                schema: "projects",
                table: "Parkings");
        }
    }
}
