using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <summary>
    /// La table <c>accounting.ReconciledMatches</c> n'a pas de colonne discriminante du
    /// compte bancaire : l'unicite <c>(CompanyId, StatementFingerprint)</c> bloquait donc
    /// le partage d'un releve entre 2 comptes.
    /// On AJOUTE une colonne <c>BankAccountId</c> (<c>uniqueidentifier NULL</c>) et on
    /// remplace l'unicite par <c>(CompanyId, BankAccountId, StatementFingerprint)</c>
    /// <b>filtre</b> sur <c>[CompanyId] IS NOT NULL AND [BankAccountId] IS NOT NULL</c>.
    ///
    /// <para>
    /// L'unicite filtree existante
    /// (<c>IX_ReconciledMatches_CompanyId_StatementFingerprint</c>) est SUPPRIMEE pour
    /// laisser place a la nouvelle, qui permet le partage d'un meme releve entre 2 comptes.
    /// </para>
    ///
    /// <para>
    /// La colonne est NULLABLE : les lignes anciennes (pre-migration) restent valides sans
    /// "backfill".
    /// </para>
    /// </summary>
    [global::Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(global::CytaVex.EntityFrameworkCore.PlatformDbContext))]
    [Migration("20260826105051_ReconciliationPerAccount")]
    public partial class ReconciliationPerAccount : Migration
    {
        /// <summary>
        /// The old index goes first because it would keep rejecting a second account for the same
        /// statement even once the new index exists.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Liberer la contrainte d'unicité actuelle (portait sur
            // (CompanyId, StatementFingerprint) seul) : elle empêche qu'un même
            // releve couvre 2 comptes.
            migrationBuilder.DropIndex(
                name: "IX_ReconciledMatches_CompanyId_StatementFingerprint",
                table: "ReconciledMatches",
                schema: "accounting");

            // Existing rows receive NULL here and fall outside the new filtered index, so no
            // uniqueness is enforced on them until BankAccountId is set. Two NULL-account rows
            // with the same company and fingerprint are therefore accepted.
            migrationBuilder.AddColumn<Guid>(
                name: "BankAccountId",
                table: "ReconciledMatches",
                schema: "accounting",
                type: "uniqueidentifier",
                nullable: true);

            // Contrainte d'unicité (CompanyId, BankAccountId, StatementFingerprint) FILTREE :
            // un meme releve reste partageable entre 2 comptes differents. Le filtre exclut
            // les lignes où CompanyId IS NULL ou BankAccountId IS NULL, qui restent donc
            // valides telles quelles.
            migrationBuilder.CreateIndex(
                name: "IX_ReconciledMatches_CompanyId_BankAccountId_StatementFingerprint",
                table: "ReconciledMatches",
                schema: "accounting",
                columns: new[] { "CompanyId", "BankAccountId", "StatementFingerprint" },
                unique: true,
                filter: "[CompanyId] IS NOT NULL AND [BankAccountId] IS NOT NULL");
        }

        /// <summary>
        /// Reverting restores uniqueness on (CompanyId, StatementFingerprint) alone, so it fails if
        /// one company has the same fingerprint recorded for two accounts; such rows must be merged
        /// or removed before rolling back.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // SQL Server refuses to drop a column that an index still references, so this index
            // has to go before BankAccountId is dropped.
            migrationBuilder.DropIndex(
                name: "IX_ReconciledMatches_CompanyId_BankAccountId_StatementFingerprint",
                table: "ReconciledMatches",
                schema: "accounting");

            // Dropping the column discards every stored account link; the rollback cannot recover
            // it afterwards.
            migrationBuilder.DropColumn(
                name: "BankAccountId",
                table: "ReconciledMatches",
                schema: "accounting");

            // Restaurer l'unicité d'origine.
            migrationBuilder.CreateIndex(
                name: "IX_ReconciledMatches_CompanyId_StatementFingerprint",
                table: "ReconciledMatches",
                schema: "accounting",
                columns: new[] { "CompanyId", "StatementFingerprint" },
                unique: true,
                filter: "[CompanyId] IS NOT NULL");
        }
    }
}
