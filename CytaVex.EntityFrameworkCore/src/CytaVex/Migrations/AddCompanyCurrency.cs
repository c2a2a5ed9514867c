/*
 * Adds three currency-formatting columns to the Companies table, and Down removes them again. Up
 * adds a decimal count defaulting to 2, a nullable symbol defaulting to "DA" with a backfill of
 * existing nulls, and a symbol-first flag defaulting to false.
 */
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260814084817_AddCompanyCurrency")]
    public partial class AddCompanyCurrency : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Non-nullable with default 2, so every existing company row receives 2 when the
            // column is added.
            migrationBuilder.AddColumn<int>(
                name: "CurrencyDecimals",
                table: "Companies",
                type: "int",
                nullable: false,
                defaultValue: 2);

            migrationBuilder.AddColumn<string>(
                name: "CurrencySymbol",
                table: "Companies",
                type: "nvarchar(max)",
                nullable: true,
                defaultValue: "DA");

            // Sets 'DA' on any row whose symbol is still null after the add; the column stays
            // nullable, so later writes may store null.
            migrationBuilder.Sql("UPDATE Companies SET CurrencySymbol = 'DA' WHERE CurrencySymbol IS NULL;");

            // Non-nullable with default false, so existing rows get the flag cleared.
            migrationBuilder.AddColumn<bool>(
                name: "CurrencySymbolFirst",
                table: "Companies",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards any stored currency settings, and rerunning Up restores only the
            // defaults.
            migrationBuilder.DropColumn(
                name: "CurrencyDecimals",
                table: "Companies");

            migrationBuilder.DropColumn(
                name: "CurrencySymbol",
                table: "Companies");

            migrationBuilder.DropColumn(
                name: "CurrencySymbolFirst",
                table: "Companies");
        }
    }
}
