using System;
using System.Threading.Tasks;
using CytaVex.Print.Documents;

namespace CytaVex.Sav;

/// <summary>
/// La lettre de rejet d'une réserve. Le document est présenté, il ne part pas.
/// </summary>
public interface IReserveRejectionLetterService
{
    /// <summary>
    /// OpenAsync presents the letter, while BuildAsync returns the document without showing it.
    /// </summary>
    Task OpenAsync(Guid reserveId);
    Task<DocumentResult> BuildAsync(Guid reserveId);
}
