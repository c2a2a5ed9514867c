using System;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260912153801_ChequeDetails")]
    public partial class ChequeDetails : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Reprise des anciens remplissages libres : quand le libellé banque
            // correspond à une banque enregistrée par la société, on rattache
            // le chèque à cette banque. Compare le libellé recadré pour
            // retrouver une ligne historique même avec des espaces en début ou
            // en fin de chaîne. Les chèques dont le libellé ne correspond à
            // aucune banque (saisi à la main) ne sont pas modifiés
            // (BankAccountId reste NULL).
            migrationBuilder.Sql(
                "UPDATE d\nSET d.BankAccountId = a.Id\nFROM cashiers.ChequeDeposits d\nJOIN treasury.BankAccounts a\n  ON a.CompanyId = d.CompanyId\n AND LTRIM(RTRIM(a.Label)) = LTRIM(RTRIM(d.BankLabel))\nWHERE d.BankAccountId IS NULL");

            // This must stay after the UPDATE above, because that statement reads BankLabel to
            // match deposits to bank accounts. Once the column is dropped, its text can no longer
            // be recovered.
            migrationBuilder.DropColumn(
                name: "BankLabel",
                schema: "cashiers",
                table: "ChequeDeposits");

            // This is nullable, so existing deposits need no backfill and read as NULL until a
            // value is written.
            migrationBuilder.AddColumn<DateTime>(
                name: "CreditedAt",
                schema: "cashiers",
                table: "ChequeDeposits",
                type: "datetime2",
                nullable: true);

            // The cheque columns on Cashier are nullable, so entries without a cheque keep NULL.
            // SQL Server rejects values longer than 120 characters here, or longer than 50 for
            // ChequeNumber.
            migrationBuilder.AddColumn<string>(
                name: "ChequeBankName",
                schema: "cashiers",
                table: "Cashier",
                type: "nvarchar(120)",
                maxLength: 120,
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "ChequeDueDate",
                schema: "cashiers",
                table: "Cashier",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ChequeNumber",
                schema: "cashiers",
                table: "Cashier",
                type: "nvarchar(50)",
                maxLength: 50,
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // These drops do not depend on each other, so their order does not matter.
            migrationBuilder.DropColumn(
                name: "CreditedAt",
                schema: "cashiers",
                table: "ChequeDeposits");

            migrationBuilder.DropColumn(
                name: "ChequeBankName",
                schema: "cashiers",
                table: "Cashier");

            migrationBuilder.DropColumn(
                name: "ChequeDueDate",
                schema: "cashiers",
                table: "Cashier");

            migrationBuilder.DropColumn(
                name: "ChequeNumber",
                schema: "cashiers",
                table: "Cashier");

            // Reversal re-creates BankLabel as non-nullable, so existing rows receive the default
            // value. The original labels are not restored, and the BankAccountId links set by Up
            // are kept.
            migrationBuilder.AddColumn<string>(
                name: "BankLabel",
                schema: "cashiers",
                table: "ChequeDeposits",
                type: "nvarchar(200)",
                maxLength: 200,
                nullable: false,
                defaultValue: "");
        }
    }
}
