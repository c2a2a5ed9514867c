using System;
using System.Threading.Tasks;
using CytaVex.Print.Documents;

namespace CytaVex.Sav;

/// <summary>
/// Fiche d'intervention — pour l'entreprise qui va passer lever la réserve.
/// </summary>
public interface IInterventionOrderService
{
    /// <summary>
    /// OpenAsync presents the sheet, and BuildAsync only produces the document.
    /// </summary>
    Task OpenAsync(Guid reserveId);
    Task<DocumentResult> BuildAsync(Guid reserveId);
}
