using System;
using System.Threading.Tasks;
using CytaVex.Crm;

namespace CytaVex.Sales;

/// <summary>
/// Porte UI commune aux onglets qui peuvent ouvrir un nouveau devis sur un bien.
/// </summary>
public interface IQuoteUi
{
    /// <summary>
    /// The bool reports to the calling tab whether a quote came out of the screen.
    /// </summary>
    Task<bool> OpenNewQuoteAsync(PropertyKind kind, Guid propertyId);
}
