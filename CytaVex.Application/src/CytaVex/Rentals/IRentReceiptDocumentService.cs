using System;
using System.Threading.Tasks;

namespace CytaVex.Rentals;

/// <summary>
/// Reçu de paiement d'une quittance.
/// </summary>
public interface IRentReceiptDocumentService
{
    /// <summary>
    /// OpenAsync presents the receipt, and BuildHtmlAsync returns its HTML.
    /// </summary>
    Task OpenAsync(Guid rentId);
    Task<string> BuildHtmlAsync(Guid rentId);
}
