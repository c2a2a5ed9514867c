/*
 * Extends the purchases schema for VAT tracking and seeds a matching ledger account. Up adds VAT
 * amount columns to work situations, supplier payment dues and supplier due payments, plus
 * nullable journal-entry links and a retention basis on purchase orders. It then inserts account
 * 44586 once per company already present in Accounts. Down drops the seven columns again, but
 * leaves the inserted account rows in place.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    [DbContext(typeof(CytaVex.EntityFrameworkCore.PlatformDbContext))]
    [Migration("20260923074515_SituationVatWaitsForTheSettlement")]
    public partial class SituationVatWaitsForTheSettlement : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is non-nullable, the default of 0 fills it on every existing row.
            // decimal(18,2) keeps 16 integer digits and 2 decimal places, so an amount such as
            // 1234.56 fits exactly.
            migrationBuilder.AddColumn<decimal>(
                name: "VatAmount",
                schema: "purchases",
                table: "WorkSituations",
                type: "decimal(18,2)",
                precision: 18,
                scale: 2,
                nullable: false,
                defaultValue: 0m);

            // This is nullable with no default, so existing dues start with no linked entry. The
            // migration declares no foreign key or index on it.
            migrationBuilder.AddColumn<Guid>(
                name: "JournalEntryId",
                schema: "purchases",
                table: "SupplierPaymentDues",
                type: "uniqueidentifier",
                nullable: true);

            // Both VAT fields on a due start at 0 for existing rows. A due created before this
            // migration therefore reads as having no pending VAT and none transferred.
            migrationBuilder.AddColumn<decimal>(
                name: "PendingVat",
                schema: "purchases",
                table: "SupplierPaymentDues",
                type: "decimal(18,2)",
                precision: 18,
                scale: 2,
                nullable: false,
                defaultValue: 0m);

            migrationBuilder.AddColumn<decimal>(
                name: "VatTransferred",
                schema: "purchases",
                table: "SupplierPaymentDues",
                type: "decimal(18,2)",
                precision: 18,
                scale: 2,
                nullable: false,
                defaultValue: 0m);

            // This is nullable like JournalEntryId on dues. Existing payments get no transfer
            // entry and a VatTransferred of 0 from the next column.
            migrationBuilder.AddColumn<Guid>(
                name: "VatTransferEntryId",
                schema: "purchases",
                table: "SupplierDuePayments",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<decimal>(
                name: "VatTransferred",
                schema: "purchases",
                table: "SupplierDuePayments",
                type: "decimal(18,2)",
                precision: 18,
                scale: 2,
                nullable: false,
                defaultValue: 0m);

            // Existing purchase orders receive the integer 0. Whatever value the code maps to 0
            // becomes their basis until it is changed.
            migrationBuilder.AddColumn<int>(
                name: "RetentionBasis",
                schema: "purchases",
                table: "PurchaseOrders",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Le compte 44586 est semé pour chaque société. `WHERE NOT EXISTS`
            // protège la société qui l'aurait déjà saisi à la main.
            migrationBuilder.Sql(@"
INSERT INTO [Accounts] ([Id], [Code], [Name], [Type], [CompanyId], [CreationTime], [IsDeleted])
SELECT NEWID(), N'44586', N'TVA sur achats en attente de règlement', 0,
       existing.[CompanyId], SYSDATETIME(), 0
  FROM (SELECT DISTINCT [CompanyId] FROM [Accounts] WHERE [CompanyId] IS NOT NULL) AS existing
 WHERE NOT EXISTS (SELECT 1 FROM [Accounts] AS already
                    WHERE already.[Code] = N'44586'
                      AND already.[CompanyId] = existing.[CompanyId]);");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The drops mirror Up column by column. The 44586 accounts seeded by Up are not
            // touched, so rerunning Up relies on its NOT EXISTS guard to avoid duplicates.
            migrationBuilder.DropColumn(
                name: "VatAmount",
                schema: "purchases",
                table: "WorkSituations");

            migrationBuilder.DropColumn(
                name: "JournalEntryId",
                schema: "purchases",
                table: "SupplierPaymentDues");

            migrationBuilder.DropColumn(
                name: "PendingVat",
                schema: "purchases",
                table: "SupplierPaymentDues");

            migrationBuilder.DropColumn(
                name: "VatTransferred",
                schema: "purchases",
                table: "SupplierPaymentDues");

            migrationBuilder.DropColumn(
                name: "VatTransferEntryId",
                schema: "purchases",
                table: "SupplierDuePayments");

            migrationBuilder.DropColumn(
                name: "VatTransferred",
                schema: "purchases",
                table: "SupplierDuePayments");

            migrationBuilder.DropColumn(
                name: "RetentionBasis",
                schema: "purchases",
                table: "PurchaseOrders");
        }
    }
}
