/*
 * Builds the two supplier schedule tools the assistant can call: a listing of dues for the coming
 * week plus an overdue summary, and an aged balance table per supplier. Both tools take no
 * parameters. Each run calls the service factory again, then filters and sorts what the service
 * returns. The weekly lines carry supplier-due link tokens that open the due's detail. AgedTable
 * turns aged balance rows into a six-column table, with supplier, four age buckets and total, and
 * gives the 61–90 and +90 cells a -1 marker whenever they are positive.
 */
using System.Linq;
using CytaVex.Modularity;
using CytaVex.Purchases;

namespace CytaVex.Modules.Purchases;

/// <summary>
/// Outils que l'IA peut utiliser sur l'échéancier fournisseurs
/// (<see cref="ISupplierDueAppService"/>) une fois le module chargé.
/// Exemple : « échéances fournisseurs de la semaine » puis
/// « balance âgée des fournisseurs » — liens directs par ligne.
/// </summary>
public static class PurchasesAiTools
{
    /// <summary>Nombre de jours de la semaine d'une requête rapide d'échéances.</summary>
    public const int WeekDays = 7;

    /// <summary>
    /// Construit les outils d'échéancier fournisseurs.
    /// </summary>
    public static IEnumerable<IAiTool> Build(Func<ISupplierDueAppService> dues)
    {
        // The weekly tool needs the purchase order view permission, not the supplier schedule one.
        yield return new DelegateAiTool(
            name: "echeances_fournisseurs_semaine",
            description:
                "Les échéances fournisseurs à payer cette semaine (aujourd'hui et "
                + "les sept jours suivants), et ce qui est déjà en retard. Sans paramètre.",
            runningLabel: "Je consulte les échéances fournisseurs de la semaine",
            requiredPermission: "Permissions.Achats.BonCommande.View",
            async (_, _) =>
            {
                // The factory is called inside the delegate, so each run gets its own service
                // instance and fresh data.
                var schedule = await dues().GetScheduleAsync();
                var today = DateTime.Today;
                // The range runs from today to the horizon and includes both ends, so it covers
                // eight calendar days: today is the 3rd, the horizon is the 10th, and both days
                // count.
                var horizon = today.AddDays(WeekDays);
                // Only dues with something left to pay are kept, so fully paid dues show in
                // neither the weekly list nor the overdue summary.
                var remaining = schedule.Dues.Where(d => d.Remaining > 0).ToList();
                // Both sides are compared as dates, so a due at any hour of the horizon day is
                // still included.
                var thisWeek = remaining
                    .Where(d => d.DueDate.Date >= today && d.DueDate.Date <= horizon)
                    .OrderBy(d => d.DueDate)
                    .ToList();
                // Overdue means strictly before today; these are only counted and summed, never
                // listed or sorted.
                var overdue = remaining.Where(d => d.DueDate.Date < today).ToList();

                // Each line starts with a link token whose type matches
                // SupplierDueUiProvider.SupplierDue, and the order number is added only when it is
                // not blank.
                var lines = thisWeek
                    .Select(d =>
                        $"[[supplier-due:{d.Id}|{d.SupplierName}]] — {d.Label}"
                        + (string.IsNullOrWhiteSpace(d.OrderNumber) ? "" : $" ({d.OrderNumber})")
                        + $" — {AiToolFormat.Amount(d.Remaining)} le {d.DueDate:dd/MM/yyyy}")
                    .ToList();
                // The placeholder replaces an empty list, but the total line below is still added,
                // with a sum of zero.
                if (lines.Count == 0) lines.Add("aucune échéance fournisseur cette semaine");
                lines.Add($"total de la semaine : {AiToolFormat.Amount(thisWeek.Sum(d => d.Remaining))}");
                // The "(s)" becomes "s" for more than one due and is dropped for exactly one, so 1
                // gives "1 échéance" and 3 gives "3 échéances".
                if (overdue.Count > 0)
                    lines.Add(
                        ($"déjà en retard : {overdue.Count} échéance(s), "
                        + AiToolFormat.Amount(overdue.Sum(d => d.Remaining)))
                        .Replace("(s)", overdue.Count > 1 ? "s" : ""));
                // The third argument labels the period shown, using the same today and horizon as
                // the filter.
                return new AiToolResult(lines, false,
                    $"échéances fournisseurs du {today:dd/MM/yyyy} au {horizon:dd/MM/yyyy}");
            });

        // The aged balance tool is gated by the supplier schedule permission, unlike the weekly
        // tool.
        yield return new DelegateAiTool(
            name: "balance_agee_fournisseurs",
            description:
                "La balance âgée des fournisseurs : ce qui reste dû à chacun, par "
                + "tranche d'ancienneté (0-30, 31-60, 61-90 jours et au-delà). "
                + "Répond à « à qui dois-je le plus, et depuis quand ». Sans paramètre.",
            runningLabel: "Je consulte la balance âgée des fournisseurs",
            requiredPermission: "Permissions.Achats.SupplierSchedule.View",
            async (_, _) =>
            {
                var rows = await dues().GetAgedBalanceAsync();
                var scope = $"balance âgée fournisseurs au {DateTime.Today:dd/MM/yyyy}";
                // Suppliers owed nothing are dropped, and the largest total comes first, which
                // answers who is owed the most.
                var withDebt = rows.Where(row => row.Total > 0)
                    .OrderByDescending(row => row.Total)
                    .ToList();
                // With no debt, the result is an empty list of lines that still carries the scope
                // label, rather than an empty table.
                if (withDebt.Count == 0)
                    return new AiToolResult(Array.Empty<string>(), false, scope);

                return AiToolResult.FromTable(AgedTable(withDebt), scope);
            });
    }

    /// <summary>Rendu en tableau (une ligne par fournisseur).</summary>
    public static AiTable AgedTable(IReadOnlyList<SupplierAgedRowDto> rows) =>
        new(
            ["Fournisseur", "0–30 j", "31–60 j", "61–90 j", "+90 j", "Total"],
            rows
                .Select(row => (IReadOnlyList<AiCell>)
                [
                    new AiCell(row.SupplierName),
                    new AiCell(AiToolFormat.Amount(row.Current)),
                    new AiCell(AiToolFormat.Amount(row.Days60)),
                    new AiCell(AiToolFormat.Amount(row.Days90),
                        row.Days90 > 0 ? -1 : 0),
                    new AiCell(AiToolFormat.Amount(row.Older),
                        row.Older > 0 ? -1 : 0),
                    new AiCell(AiToolFormat.Amount(row.Total)),
                ])
                .ToList());
}
