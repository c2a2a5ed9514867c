/*
 * Prints the budget report of a site. It fetches the report and the site's name, turns the figures
 * into a model of preformatted French strings, and renders it. OpenAsync runs BuildAsync, then
 * hands the result to the document output to open.
 */
using global::CytaVex.Carriers;
using global::CytaVex.Company;
using global::CytaVex.Enums;
using global::CytaVex.Formatting;
using global::CytaVex.Print.Documents;

namespace CytaVex.Chantier;

/// <summary>
/// Prints the budget report of a site: per phase the budget, the committed amount and the gap,
/// with the totals and the purchases not yet charged to a phase.
/// </summary>
public class PhaseBudgetDocumentService : AppServiceBase, IPhaseBudgetDocumentService
{
    private static readonly System.Globalization.CultureInfo Fr = FrenchTypography.French;

    private readonly IPhaseBudgetService _budgets;
    private readonly ICarrierRegistry _carriers;
    private readonly IDocumentRenderer _renderer;
    private readonly IDocumentOutput _output;

    public PhaseBudgetDocumentService(
        IPhaseBudgetService budgets,
        ICarrierRegistry carriers,
        IDocumentRenderer renderer,
        IDocumentOutput output,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _budgets = budgets;
        _carriers = carriers;
        _renderer = renderer;
        _output = output;
    }

    /// <summary>
    /// BuildAsync produces the document, and the output only opens it.
    /// </summary>
    public async Task OpenAsync(CarrierRef site) => await _output.OpenAsync(await BuildAsync(site));

    public async Task<DocumentResult> BuildAsync(CarrierRef site)
    {
        // The name is looked up separately because the report carries figures only.
        var report = await _budgets.GetReportAsync(site);
        var siteName = await _carriers.NameAsync(site);
        // Missing budget, gap or percentage are shown as a dash. Percentages keep one decimal.
        // Unallocated stays null unless it is above zero. The date printed is the day of printing.
        var model = new PhaseBudget
        {
            SiteName = siteName,
            AsOf = FrenchTypography.LongDate(DateTime.Today),
            Lines = report.Phases.Select(row => new PhaseBudgetLine(
                    PhaseName: row.PhaseName,
                    Budget: row.Budget is { } budget ? Amount(budget) : "—",
                    Committed: Amount(row.Committed),
                    Gap: row.Gap is { } gap ? Amount(gap) : "—",
                    GapPercent: row.GapPercent is { } percent ? FrenchTypography.Percent((decimal)percent, Fr, 1) : "—",
                    IsOverrun: row.IsOverrun))
                .ToList(),
            BudgetTotal = Amount(report.BudgetTotal),
            CommittedTotal = Amount(report.CommittedTotal),
            GapTotal = report.GapTotal is { } total ? Amount(total) : "—",
            Unallocated = report.Unallocated > 0 ? Amount(report.Unallocated) : null,
        };
        // The file name is built from the site's name as it stands.
        return await _renderer.RenderAsync(DocumentKeys.PhaseBudget, model, Language.Fr, $"budget-{siteName}");
    }

    /// <summary>
    /// Amounts use the current currency format in French culture, as in the other printed
    /// documents.
    /// </summary>
    private static string Amount(decimal value) => CurrencyFormat.Current.Write(value, Fr);
}
