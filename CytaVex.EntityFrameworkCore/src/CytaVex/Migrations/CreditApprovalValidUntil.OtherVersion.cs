using System;
using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <summary>
    /// Ajoute <c>financing.credit_approvals.valid_until</c> :
    /// date/heure d'expiration d'une attestation, permettant de sortir
    /// automatiquement du pipeline crédit (ou forcer « À relancer ») un
    /// dossier dont l'accord arrive à échéance. Nullable :
    /// NULL = pas de date d'expiration.
    /// </summary>
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260912134600_CreditApprovalValidUntil")]
    public partial class CreditApprovalValidUntil : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable with no default, so existing approvals get NULL (no expiry) and the column
            // can be added to a populated table without a backfill. datetime2 stores no time zone
            // or offset.
            migrationBuilder.AddColumn<DateTime>(
                name: "valid_until",
                schema: "financing",
                table: "credit_approvals",
                type: "datetime2",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column deletes every stored expiry date; running Up again restores the
            // column with NULL only.
            migrationBuilder.DropColumn(
                name: "valid_until",
                schema: "financing",
                table: "credit_approvals");
        }
    }
}
