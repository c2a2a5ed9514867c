/*
 * Builds the AI tools that answer questions about one property programme or a sales period: stock,
 * dated sales, works budget, margin, supplier commitment and sales pace. Every tool except the
 * sales one first runs ResolveAsync to turn the programme argument into a project. If that fails,
 * the tool returns the resolver's follow-up question. Otherwise it calls one service and formats
 * the report as text lines or as a table from the public builders below. The sales tool instead
 * reads a period through Period, Month and Day. A report with nothing to show gives an empty
 * result that carries only its subject.
 */
using System.Globalization;
using CytaVex.Chantier;
using CytaVex.Clients.Dtos;
using CytaVex.Crm;
using CytaVex.Formatting;
using CytaVex.Projects;
using CytaVex.Modularity;
using CytaVex.Purchases;
using CytaVex.Sales;

namespace CytaVex.Modules.Promotions;

/// <summary>
/// Outils d'IA propres aux promotions : le stock, les ventes, le budget travaux et la rentabilité d'un
/// programme. Rien de ce que couvre cette famille n'existe chez
/// un contact isolé : on passe par la promotion.
/// </summary>
public static class PromotionsAiTools
{
    /// <summary>
    /// Placeholder for a value that is absent: no budget, no gap, no margin percentage or no
    /// average delay.
    /// </summary>
    private const string Dash = "—";

    /// <summary>
    /// Build is an iterator, so the tools are only created when the sequence is enumerated, and a
    /// second enumeration creates new instances. The service factories are called inside the tool
    /// bodies, so each run takes a service from its factory at that moment. All six tools require
    /// the same projects view permission.
    /// </summary>
    public static IEnumerable<IAiTool> Build(
        Func<IProjectAppService> projects,
        Func<ICommissionAppService> commissions,
        Func<Chantier.IPhaseBudgetService> budgets,
        Func<Chantier.ISiteAnalyticsService> analytics,
        Func<Purchases.IPurchaseOrderAppService> orders,
        Func<ISalesVelocityService> velocity)
    {
        yield return new DelegateAiTool(
            "stock_biens",
            "L'état du stock d'un programme : disponible, réservé, vendu. Paramètre : programme (son nom).",
            "Je consulte le stock du programme",
            "Permissions.Projects.Projects.View",
            async (arguments, _) =>
            {
                // ResolveAsync returns either a project or a failure, never both. A non-null
                // failure is already the reply to the user.
                var (project, failure) = await ResolveAsync(projects, arguments);
                if (failure is not null)
                {
                    return failure;
                }

                // The null-forgiving operator relies on ResolveAsync giving a project whenever
                // failure is null.
                var stock = await projects().GetStockAsync(project!.Id);

                // This reply is plain lines: a link to the programme, then its available, booked,
                // sold and total counts.
                return new AiToolResult(
                    [
                        AiToolFormat.Link("project", project.Id, project.Name),
                        $"disponible : {stock.Available}",
                        $"réservé : {stock.Booked}",
                        $"vendu : {stock.Sold}",
                        $"total : {stock.Total}"
                    ],
                    false,
                    "stock du programme " + project!.Name);
            });

        yield return new DelegateAiTool(
            "ventes_periode",
            "Les ventes conclues sur une période. Paramètres : debut et fin (jj/mm/aaaa), ou mois (mm/aaaa).",
            "Je consulte les ventes de la période",
            "Permissions.Projects.Projects.View",
            async (arguments, _) =>
            {
                // Period returns false when it finds neither a valid month nor a valid start and
                // end pair. Precision is set on every path, so the question text is there in that
                // case.
                if (!Period(arguments, out var from, out var to, out var precision))
                {
                    return AiToolResult.NeedsPrecision(precision!);
                }

                // The request asks for at most 500 items. The header count and total below are
                // computed from sales.Items, so they cover only the items returned.
                var sales = await commissions().GetPagedAsync(new PagedCommissionRequestDto
                {
                    From = from,
                    To = to,
                    MaxResultCount = 500
                });

                // Each sale becomes one line in creation order: date, property link whose kind
                // comes from KindOf, client link, and the Base amount.
                var lines = sales.Items.OrderBy(sale => sale.CreationTime).Select(sale =>
                    $"{sale.CreationTime:dd/MM/yyyy} — {AiToolFormat.Link(KindOf(sale.PropertyKind), sale.PropertyId, sale.PropertyLabel)} — {AiToolFormat.Link("client", sale.ClientId, sale.ClientName)} — {AiToolFormat.Amount(sale.Base)}")
                    .ToList();

                // On an empty page the sum is 0 and the header reads "0 vente(s)" with no lines
                // after it.
                var total = sales.Items.Sum(sale => sale.Base);

                return new AiToolResult(
                    [$"{sales.Items.Count} vente(s) — {AiToolFormat.Amount(total)}", .. lines],
                    false,
                    $"ventes conclues, du {from:dd/MM/yyyy} au {to:dd/MM/yyyy}");
            });

        yield return new DelegateAiTool(
            "budget_promotion",
            "Le budget d'un programme, lot de travaux par lot de travaux : budget, engagé, facturé et l'écart au budget. Répond à « ce programme tient-il son budget ? ». Paramètre : programme (son nom).",
            "Je consulte le budget de la promotion",
            "Permissions.Projects.Projects.View",
            async (arguments, _) =>
            {
                var (project, failure) = await ResolveAsync(projects, arguments);
                if (failure is not null)
                {
                    return failure;
                }

                // The budget service is addressed through the promotion's carrier reference, not
                // the bare project id.
                var report = await budgets().GetReportAsync(PromotionCarrierProvider.Ref(project!.Id));
                var subject = "budget des travaux, " + project.Name;

                // The result is empty only when there are no phases and nothing unallocated. A
                // programme with no phases but 1 200 unallocated still gets a Total row and a "Non
                // ventilé" row.
                return report.Phases.Count == 0 && report.Unallocated == 0
                    ? new AiToolResult([], false, subject)
                    : AiToolResult.FromTable(BudgetTable(report), subject);
            });

        yield return new DelegateAiTool(
            "rentabilite_promotion",
            "La rentabilité d'un programme : coût de revient réel, produits confirmés, marge brute et marge en pourcentage. Répond à « quelle est la marge de ce programme ? ». Paramètre : programme (son nom).",
            "Je consulte la rentabilité de la promotion",
            "Permissions.Projects.Projects.View",
            async (arguments, _) =>
            {
                var (project, failure) = await ResolveAsync(projects, arguments);
                if (failure is not null)
                {
                    return failure;
                }

                var report = await analytics().GetReportAsync(PromotionCarrierProvider.Ref(project!.Id));
                // The report's own project name is preferred. A blank one falls back to the
                // resolved project's name, then to an empty string.
                var name = string.IsNullOrWhiteSpace(report.ProjectName) ? project.Name ?? string.Empty : report.ProjectName;
                var subject = "coûts et produits validés, " + name;

                // Both totals must be zero for an empty result. Cost 0 with revenue 5 000 still
                // produces the table.
                return report.CostTotal == 0 && report.RevenueTotal == 0
                    ? new AiToolResult([], false, subject)
                    : AiToolResult.FromTable(MarginTable(report, name), subject);
            });

        yield return new DelegateAiTool(
            "engagement_fournisseurs_promotion",
            "Ce qui est engagé chez les fournisseurs sur un programme : engagé TTC, facturé, reste à facturer et nombre de bons de commande. Paramètre : programme (son nom).",
            "Je consulte l'engagement fournisseurs de la promotion",
            "Permissions.Projects.Projects.View",
            async (arguments, _) =>
            {
                var (project, failure) = await ResolveAsync(projects, arguments);
                if (failure is not null)
                {
                    return failure;
                }

                var commitment = await orders().GetProjectCommitmentAsync(project!.Id);
                var subject = "engagement fournisseurs, " + project.Name;

                // Emptiness is judged on the order count alone, whatever the amounts say.
                return commitment.OrderCount == 0
                    ? new AiToolResult([], false, subject)
                    : AiToolResult.FromTable(CommitmentTable(commitment, project.Name ?? string.Empty), subject);
            });

        yield return new DelegateAiTool(
            "vitesse_de_vente",
            "La vitesse de vente d'un programme : ventes par mois, délai moyen entre la réservation et la vente, lots restants et date projetée d'écoulement du stock. Paramètre : programme (son nom).",
            "Je consulte la vitesse de vente du programme",
            "Permissions.Projects.Projects.View",
            async (arguments, _) =>
            {
                var (project, failure) = await ResolveAsync(projects, arguments);
                if (failure is not null)
                {
                    return failure;
                }

                var measured = await velocity().GetAsync(project!.Id);
                var subject = "ventes datées, " + project.Name;

                return measured.HasData
                    ? AiToolResult.FromTable(VelocityTable(measured, project.Name ?? string.Empty), subject)
                    : new AiToolResult([], false, subject);
            });
    }

    /// <summary>
    /// Produces a Total row first, then one row per phase, then an optional "Non ventilé" row. The
    /// integer on each cell is 0 except in gap cells and the margin cell, where it carries a sign.
    /// </summary>
    public static AiTable BudgetTable(PhaseBudgetReportDto report)
    {
        // The total budget shows Dash when HasAnyBudget is false. The total gap counts as an
        // overrun when it is positive: GapTotal 3 000 gets -1, while -500 gets 1.
        List<IReadOnlyList<AiCell>> rows =
        [
            new AiCell[]
            {
                new AiCell("Total", 0),
                new AiCell(report.HasAnyBudget ? AiToolFormat.Amount(report.BudgetTotal) : Dash, 0),
                new AiCell(AiToolFormat.Amount(report.CommittedTotal), 0),
                new AiCell(AiToolFormat.Amount(report.InvoicedTotal), 0),
                GapCell(report.GapTotal, report.GapTotal > 0)
            }
        ];

        // Phases sort by gap, largest first, and a null gap maps to decimal.MinValue so it sorts
        // last. Phases with equal gaps keep their Order. For example, gaps 2 000, null and -300
        // sort as 2 000, -300, null.
        rows.AddRange(report.Phases
            .OrderByDescending(phase => phase.Gap ?? decimal.MinValue)
            .ThenBy(phase => phase.Order)
            .Select(phase => new AiCell[]
            {
                new AiCell(phase.PhaseName, 0),
                new AiCell(phase.Budget is { } budget ? AiToolFormat.Amount(budget) : Dash, 0),
                new AiCell(AiToolFormat.Amount(phase.Committed), 0),
                new AiCell(AiToolFormat.Amount(phase.Invoiced), 0),
                GapCell(phase.Gap, phase.IsOverrun)
            }));

        // The unallocated amount appears only in the committed column, and only when it is
        // positive.
        if (report.Unallocated > 0)
        {
            rows.Add(new AiCell[]
            {
                new AiCell("Non ventilé", 0),
                new AiCell(Dash, 0),
                new AiCell(AiToolFormat.Amount(report.Unallocated), 0),
                new AiCell(Dash, 0),
                new AiCell(Dash, 0)
            });
        }

        return new AiTable(["Phase", "Budget", "Engagé", "Facturé", "Écart"], rows);
    }

    /// <summary>
    /// A single-row table. The margin cell's integer is Math.Sign of the margin: -1 for a loss, 0
    /// at break-even, 1 for a profit. A null percentage shows Dash.
    /// </summary>
    public static AiTable MarginTable(SiteAnalyticsReportDto report, string name)
    {
        IReadOnlyList<AiCell> row = new AiCell[]
        {
            new AiCell(name, 0),
            new AiCell(AiToolFormat.Amount(report.CostTotal), 0),
            new AiCell(AiToolFormat.Amount(report.RevenueTotal), 0),
            new AiCell(AiToolFormat.Amount(report.Margin), Math.Sign(report.Margin)),
            new AiCell(report.MarginPercent is { } percent ? FrenchTypography.PercentCompact(percent, null) : Dash, 0)
        };

        return new AiTable(
            ["Promotion", "Coût de revient réel", "Produits confirmés", "Marge brute", "Marge"],
            [row]);
    }

    /// <summary>
    /// A single-row table. The order count is written with the invariant culture, so no group
    /// separators are added.
    /// </summary>
    public static AiTable CommitmentTable(ProjectCommitmentDto commitment, string name)
    {
        IReadOnlyList<AiCell> row = new AiCell[]
        {
            new AiCell(name, 0),
            new AiCell(AiToolFormat.Amount(commitment.CommittedInclTax), 0),
            new AiCell(AiToolFormat.Amount(commitment.InvoicedTotal), 0),
            new AiCell(AiToolFormat.Amount(commitment.RemainingToInvoice), 0),
            new AiCell(commitment.OrderCount.ToString(CultureInfo.InvariantCulture), 0)
        };

        return new AiTable(
            ["Promotion", "Engagé TTC", "Facturé", "Reste à facturer", "Bons de commande"],
            [row]);
    }

    /// <summary>
    /// Sales per month use the "0.#" pattern in the fr-DZ culture, so 2.5 shows as "2,5" and 3.0 as
    /// "3". The average delay is rounded with Math.Round's default to-even rule, so 12.5 shows as
    /// "12 j" and 13.5 as "14 j".
    /// </summary>
    public static AiTable VelocityTable(SalesVelocityDto measured, string name)
    {
        IReadOnlyList<AiCell> row = new AiCell[]
        {
            new AiCell(name, 0),
            new AiCell(measured.SalesPerMonth.ToString("0.#", CultureInfo.GetCultureInfo("fr-DZ")), 0),
            new AiCell(measured.AverageReservationToSaleDays is { } days
                ? Math.Round(days).ToString("0", CultureInfo.InvariantCulture) + " j"
                : Dash, 0),
            new AiCell(measured.UnitsAvailable.ToString(CultureInfo.InvariantCulture), 0),
            new AiCell(SellOut(measured), 0)
        };

        return new AiTable(
            ["Promotion", "Ventes par mois", "Réservation → vente", "Lots restants", "Épuisement du stock"],
            [row]);
    }

    /// <summary>
    /// The no-units case is checked before the projected date, so a sold-out programme never shows
    /// a projection. With units left and a date, for example 4.2 months, the text reads "≈ 4,2
    /// mois, vers" followed by the month and year.
    /// </summary>
    private static string SellOut(SalesVelocityDto measured)
    {
        if (measured.UnitsAvailable == 0)
        {
            return "Tout est vendu ou réservé";
        }

        if (measured.ProjectedSellOutDate is not { } date)
        {
            return "Aucune vente datée : pas de projection";
        }

        return $"≈ {measured.MonthsToSellOut?.ToString("0.#", CultureInfo.GetCultureInfo("fr-DZ"))} mois, vers {date:MM/yyyy}";
    }

    /// <summary>
    /// A null gap shows Dash with a 0 marker. Any value, including 0, is an overrun (-1) or not (1)
    /// purely by the overrun flag.
    /// </summary>
    private static AiCell GapCell(decimal? gap, bool overrun) =>
        gap is { } value
            ? new AiCell(AiToolFormat.Amount(value), overrun ? -1 : 1)
            : new AiCell(Dash, 0);

    /// <summary>
    /// The name is read from the keys programme, projet or parametres. The short project list is
    /// always loaded first, so that a missing name can be answered with up to ten programme names.
    /// Matching is a case-insensitive substring search. A single match wins. Among several, a
    /// unique exact match on the trimmed name wins: "Les Pins" picks itself over "Les Pins II". Two
    /// equal names get the list of matches instead.
    /// </summary>
    private static async Task<(SelectItemDto? Project, AiToolResult? Failure)> ResolveAsync(
        Func<IProjectAppService> projects,
        IReadOnlyDictionary<string, string> arguments)
    {
        var wanted = Argument(arguments, "programme", "projet", "parametres");
        var all = await projects().GetShortProjectListAsync();

        if (string.IsNullOrWhiteSpace(wanted))
        {
            // The suggestions are the first ten programmes in the order the service returns them.
            return (null, AiToolResult.NeedsPrecision("Quel programme ? " + string.Join(", ", all.Take(10).Select(p => p.Name))));
        }

        var matches = all
            .Where(p => (p.Name ?? string.Empty).Contains(wanted, StringComparison.OrdinalIgnoreCase))
            .ToList();

        if (matches.Count == 0)
        {
            return (null, AiToolResult.NeedsPrecision("Aucun programme ne s'appelle « " + wanted + " »."));
        }

        if (matches.Count > 1)
        {
            // The stored name is trimmed here, and Argument has already trimmed wanted, so
            // surrounding spaces on either side do not block an exact match.
            var exact = matches.Where(p => string.Equals((p.Name ?? string.Empty).Trim(), wanted, StringComparison.OrdinalIgnoreCase)).ToList();
            if (exact.Count == 1)
            {
                return (exact[0], null);
            }

            return (null, AiToolResult.NeedsPrecision("Lequel ? " + string.Join(", ", matches.Select(p => p.Name))));
        }

        return (matches[0], null);
    }

    /// <summary>
    /// Maps a property kind to the entity type used in sale links. Any kind not listed, including
    /// values outside the enum, falls to "apartment".
    /// </summary>
    private static string KindOf(PropertyKind kind) => kind switch
    {
        PropertyKind.Local => "local",
        PropertyKind.Parking => "parking",
        PropertyKind.Listing => "listing",
        _ => "apartment"
    };

    /// <summary>
    /// Tries the keys in the given order and returns the first non-blank value, trimmed. Key
    /// matching follows the dictionary's own comparer.
    /// </summary>
    private static string? Argument(IReadOnlyDictionary<string, string> arguments, params string[] names)
    {
        foreach (var name in names)
        {
            if (arguments.TryGetValue(name, out var value) && !string.IsNullOrWhiteSpace(value))
            {
                return value.Trim();
            }
        }

        return null;
    }

    /// <summary>
    /// A month argument takes priority. If it is missing or does not parse, the start and end pair
    /// is tried instead. Both dates must be present and must parse, or the method returns false.
    /// </summary>
    private static bool Period(
        IReadOnlyDictionary<string, string> arguments,
        out DateTime from,
        out DateTime to,
        out string precision)
    {
        from = default;
        to = default;
        precision = "Sur quelle période ? (mois mm/aaaa, ou début et fin en jj/mm/aaaa)";

        var month = Argument(arguments, "mois");
        if (month is not null && Month(month) is { } first)
        {
            from = first;
            // The upper bound is the last day of the month at midnight. For month 02 of a leap
            // year it is the 29th at 00:00.
            to = from.AddMonths(1).AddDays(-1);
            return true;
        }

        // Both the unaccented and the accented spelling of the start key are accepted.
        var start = Argument(arguments, "debut", "début");
        if (start is not null)
        {
            var end = Argument(arguments, "fin");
            if (end is not null && Day(start) is { } startDay && Day(end) is { } endDay)
            {
                from = startDay;
                to = endDay;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Strict invariant parsing accepts "03/2025", "3/2025" or "2025-03", and the result is always
    /// pinned to the 1st of the month.
    /// </summary>
    private static DateTime? Month(string text)
    {
        if (!DateTime.TryParseExact(
                text.Trim(),
                ["MM/yyyy", "M/yyyy", "yyyy-MM"],
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out var parsed))
        {
            return null;
        }

        return new DateTime(parsed.Year, parsed.Month, 1);
    }

    /// <summary>
    /// Accepts day-first dates with or without leading zeros, or ISO year-month-day. The time of
    /// day is dropped from the result.
    /// </summary>
    private static DateTime? Day(string text)
    {
        if (!DateTime.TryParseExact(
                text.Trim(),
                ["dd/MM/yyyy", "d/M/yyyy", "yyyy-MM-dd"],
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out var parsed))
        {
            return null;
        }

        return parsed.Date;
    }
}
