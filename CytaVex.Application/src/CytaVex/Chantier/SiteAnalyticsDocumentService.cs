/*
 * Turns a precomputed site-analytics report into a printable French document. BuildAsync formats
 * the totals, the margin and each cost or revenue heading with its pieces as strings, then renders
 * the "site-analytics" template. OpenAsync builds the same document and hands it to the document
 * output. Every amount goes through the company's currency format with French culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Formatting;
using CytaVex.Print;
using CytaVex.Print.Documents;

namespace CytaVex.Chantier;

/// <summary>Analytique chantier sous forme d'un document imprimable.</summary>
public sealed class SiteAnalyticsReportDto
{
    public Guid ProjectId { get; set; }
    public string ProjectName { get; set; } = string.Empty;
    public int Year { get; set; }
    public decimal CostTotal { get; set; }
    public decimal RevenueTotal { get; set; }
    public decimal Margin { get; set; }
    /// <summary>
    /// Null when no percentage exists; it is then printed as a dash.
    /// </summary>
    public decimal? MarginPercent { get; set; }
    /// <summary>
    /// Holds twelve entries by default; BuildAsync prints neither these nor Year.
    /// </summary>
    public decimal[] MonthlyCosts { get; set; } = new decimal[12];
    public List<AnalyticsNatureDto> Costs { get; set; } = [];
    public List<AnalyticsNatureDto> Revenues { get; set; } = [];
}

/// <summary>Un poste de coût ou de produit de l'analytique chantier.</summary>
public sealed class AnalyticsNatureDto
{
    /// <summary>
    /// A report key such as "Labor", which NatureKey maps to a template key.
    /// </summary>
    public string Key { get; set; } = string.Empty;

    public decimal Total { get; set; }
    public List<AnalyticsPieceDto> Pieces { get; set; } = [];
}

/// <summary>
/// Produit l'analytique chantier sous forme d'un document imprimable.
/// </summary>
public class SiteAnalyticsDocumentService
    : AppServiceBase, ISiteAnalyticsDocumentService
{
    private static readonly CultureInfo Fr = FrenchTypography.French;
    private readonly IDocumentRenderer _renderer;
    private readonly IDocumentOutput _output;

    public SiteAnalyticsDocumentService(
        IDocumentRenderer renderer,
        IDocumentOutput output,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _renderer = renderer;
        _output = output;
    }

    /// <summary>
    /// Builds the document, then passes the result to the output service to open.
    /// </summary>
    public async Task OpenAsync(SiteAnalyticsReportDto report)
        => await _output.OpenAsync(await BuildAsync(report));

    public async Task<DocumentResult> BuildAsync(SiteAnalyticsReportDto report)
    {
        // The "as of" date is today, whatever the report's Year; the document is named
        // "analytique-" followed by the project name.
        var analytics = new SiteAnalytics
        {
            ProjectName = report.ProjectName,
            AsOf = FrenchTypography.LongDate(DateTime.Today),
            CostTotal = Amount(report.CostTotal),
            RevenueTotal = Amount(report.RevenueTotal),
            Margin = Amount(report.Margin),
            MarginPercent = report.MarginPercent is null
                ? "—"
                : FrenchTypography.PercentCompact(report.MarginPercent.Value, Fr),
            Costs = Natures(report.Costs),
            Revenues = Natures(report.Revenues)
        };
        return await _renderer.RenderAsync(
            "site-analytics", analytics, Language.Fr,
            "analytique-" + report.ProjectName);
    }

    /// <summary>
    /// Keeps the order of headings and pieces. Each heading gets its template key, its formatted
    /// total and its pieces with short dates and amounts; an unknown key falls back to the stock
    /// key.
    /// </summary>
    private static List<AnalyticsNature> Natures(
        IEnumerable<AnalyticsNatureDto> natures)
        => natures.Select(nature => new AnalyticsNature(
            NatureKey(nature.Key),
            Amount(nature.Total),
            nature.Pieces.Select(piece => new AnalyticsPiece(
                    piece.Label,
                    FrenchTypography.ShortDate(piece.Date),
                    Amount(piece.Amount)))
                .ToList())).ToList();

    // Clés nommées, pas des libellés français.
    public static string NatureKey(string reportKey) => reportKey switch
    {
        "Situations" => "analytics_situations",
        "Stock" => "analytics_stock",
        "Labor" => "analytics_labor",
        "Fees" => "analytics_fees",
        "Imputed" => "analytics_imputed",
        "Sales" => "analytics_sales",
        _ => "analytics_stock"
    };

    /// <summary>
    /// Every amount in the document passes through here, using the company's current currency
    /// settings and French culture.
    /// </summary>
    private static string Amount(decimal value)
        => CytaVex.Company.CurrencyFormat.Current.Write(value, Fr);
}
