using System;
using System.Threading.Tasks;

namespace CytaVex.Rentals;

/// <summary>
/// La reddition de comptes propriétaire comme document.
/// </summary>
public interface IOwnerStatementDocumentService
{
    /// <summary>
    /// Period bounds match GetStatementAsync.
    /// </summary>
    Task OpenAsync(Guid ownerId, DateTime from, DateTime to);
}
