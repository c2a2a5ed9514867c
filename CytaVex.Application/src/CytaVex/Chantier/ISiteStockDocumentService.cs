using System.Threading.Tasks;
using CytaVex.Carriers;
using CytaVex.Print.Documents;

namespace CytaVex.Chantier;

/// <summary>
/// The stock log as a printable document: what each delivery cost and which phase it went to.
/// </summary>
public interface ISiteStockDocumentService
{
    /// <summary>Renders the log and opens the print preview.</summary>
    Task OpenAsync(CarrierRef carrier, string siteName);

    /// <summary>
    /// The rendered document itself, so the same log can be reused elsewhere without a second
    /// copy of the layout.
    /// </summary>
    Task<DocumentResult> BuildAsync(CarrierRef carrier, string siteName);
}
