using System.Threading.Tasks;
using CytaVex.Print.Documents;

namespace CytaVex.Treasury;

/// <summary>
/// Le rapport de trésorerie comme document, bâti depuis un <see cref="TreasuryReportInputDto"/>.
/// </summary>
public interface ITreasuryReportDocumentService
{
    /// <summary>
    /// OpenAsync presents the report. BuildAsync is the same input without opening it.
    /// </summary>
    Task OpenAsync(TreasuryReportInputDto input);

    /// <summary>
    /// Le <see cref="DocumentResult"/> bâti, sans l'ouvrir.
    /// </summary>
    Task<DocumentResult> BuildAsync(TreasuryReportInputDto input);
}
