using CytaVex.Domain;
using CytaVex.Formatting;
using CytaVex.Print.Documents;

namespace CytaVex.Treasury;

/// <summary>
/// The French monthly treasury report. The caller hands over the computed facts, the editable
/// narrative and the assumptions; this service only composes the model and hands it to the renderer.
/// Output goes through the injected <see cref="IDocumentOutput"/>.
/// </summary>
public class TreasuryReportDocumentService : AppServiceBase, ITreasuryReportDocumentService
{
    private readonly IDocumentRenderer _renderer;
    private readonly IDocumentOutput _output;

    public TreasuryReportDocumentService(
        IDocumentRenderer renderer,
        IDocumentOutput output,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _renderer = renderer;
        _output = output;
    }

    /// <summary>Renders the report and hands it to the UI shell via <see cref="IDocumentOutput.OpenAsync"/>.</summary>
    public async Task OpenAsync(TreasuryReportInputDto input) => await _output.OpenAsync(await BuildAsync(input));

    /// <summary>Renders the report without delivering it anywhere.</summary>
    public async Task<DocumentResult> BuildAsync(TreasuryReportInputDto input)
    {
        // Year and Month must form a valid date (Month 1 to 12, Year 1 to 9999), or this
        // constructor throws before anything renders; the day is pinned to 1 only to name the
        // month.
        var generatedOn = new DateTime(input.Year, input.Month, 1);
        var model = new TreasuryReport
        {
            MonthName = FrenchTypography.LongMonth(generatedOn),
            GeneratedOn = FrenchTypography.LongDate(DateTime.Today),
            Narrative = input.NarrativeText,
            Facts = input.Facts.Facts
                .Select(fact => new TreasuryFact(fact.Text, fact.SourceLabelKey))
                .ToList(),
            Assumptions = input.AssumptionsText
        };
        // The file name pads the month to two digits, so March 2025 gives "tresorerie-2025-03" and
        // the names sort by month.
        return await _renderer.RenderAsync("treasury-report", model, CytaVex.Enums.Language.French, $"tresorerie-{input.Year}-{input.Month:D2}");
    }
}
