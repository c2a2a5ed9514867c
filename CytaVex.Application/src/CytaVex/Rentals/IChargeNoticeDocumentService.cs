using System;
using System.Threading.Tasks;

namespace CytaVex.Rentals;

/// <summary>
/// Note de décompte des charges — le document du règlement d'un exercice, celui qu'on remet au
/// locataire.
/// </summary>
public interface IChargeNoticeDocumentService
{
    /// <summary>
    /// OpenAsync presents the notice, and BuildHtmlAsync returns its HTML.
    /// </summary>
    Task OpenAsync(Guid settlementId);
    Task<string> BuildHtmlAsync(Guid settlementId);
}
