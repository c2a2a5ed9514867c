using CytaVex.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CytaVex.Migrations
{
    /// <summary>
    /// Backfills the typed status fields of system-generated interactions recorded before them:
    /// the legacy phrasing had the shape «{from} → {to}» in `Subject` with no `NewStatus`.
    ///
    /// Only rows in that exact shape qualify: the `Subject` must equal `{from} → {to}` for two
    /// different stages. Any renamed system interaction no longer matches and is left untouched.
    ///
    /// The WHERE clause repeats «IsSystemGenerated = 1 AND NewStatus IS NULL», so the statement
    /// only touches rows that have not been backfilled yet.
    /// </summary>
    [DbContext(typeof(PlatformDbContext))]
    [Migration("20260807152435_BackfillInteractionStatusChangeText")]
    public partial class BackfillInteractionStatusChangeText : Migration
    {
        // The stage names and their integer values as stored in the status columns.
        private static readonly (string Name, int Value)[] Stages =
        [
            ("Lead", 1),
            ("Actif", 2),
            ("Grand compte", 3),
            ("Fiche d'intérêt", 4),
            ("Fort potentiel", 5),
            ("Projet de vente", 6),
            ("Visite effectuée", 7),
            ("Document déposé", 8),
            ("Rendez-vous", 9),
            ("Réservation", 10),
            ("Compromis", 11),
            ("Financement approuvé", 12),
        ];

        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each pair matches a distinct Subject, and the NewStatus IS NULL filter drops a row
            // once it is set. Each row changes at most once, so pair order does not matter.
            foreach (var (from, fromValue) in Stages)
            {
                foreach (var (to, toValue) in Stages)
                {
                    // A stage paired with itself is no status change, so 12 stages give 12 × 11 =
                    // 132 UPDATE statements.
                    if (from == to) continue;
                    // Apostrophes are doubled so "Fiche d'intérêt" stays inside the N'…' literal,
                    // and the N prefix keeps accented names intact. With suppressTransaction
                    // false, each statement runs inside the migration's transaction, so one
                    // failure rolls back every pair.
                    migrationBuilder.Sql(
                        $"UPDATE [clients].[ClientInteractions]\n" +
                        $"SET [PreviousStatus] = {fromValue},\n" +
                        $"    [NewStatus] = {toValue},\n" +
                        $"    [Subject] = NULL\n" +
                        $"WHERE [IsSystemGenerated] = 1\n" +
                        $"  AND [NewStatus] IS NULL\n" +
                        $"  AND [Subject] = N'{from.Replace("'", "''")} ' + {"NCHAR(8594)"} + N' {to.Replace("'", "''")}';",
                        suppressTransaction: false);
                }
            }
        }

        // Up() cleared `Subject`, so a backfilled row's from/to exists only in the typed columns.
        // This rebuilds the exact text Up() read: the arrow NCHAR(8594) between `{from} ` and
        // ` {to}`, and clears the typed columns again.
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            foreach (var (from, fromValue) in Stages)
            {
                foreach (var (to, toValue) in Stages)
                {
                    // Up() never wrote equal pairs, so they are skipped here too.
                    if (from == to) continue;
                    // Uses the same quoting as Up(), so PreviousStatus 1 with NewStatus 2 becomes
                    // «Lead → Actif» again.
                    migrationBuilder.Sql(
                        $"UPDATE [clients].[ClientInteractions]\n" +
                        $"SET [Subject] = N'{from.Replace("'", "''")} ' + {"NCHAR(8594)"} + N' {to.Replace("'", "''")}',\n" +
                        $"    [PreviousStatus] = NULL,\n" +
                        $"    [NewStatus] = NULL\n" +
                        $"WHERE [IsSystemGenerated] = 1\n" +
                        $"  AND [PreviousStatus] = {fromValue}\n" +
                        $"  AND [NewStatus] = {toValue};",
                        suppressTransaction: false);
                }
            }
        }
    }
}
