using CytaVex.Cashiers;

namespace CytaVex.Projects.Units;

/// <summary>
/// Unified unit lookup treating appartments, parkings and premises as one flat unit set.
/// </summary>
public interface IUnitLookupService
{
    /// <summary>
    /// Units for a client.
    /// </summary>
    Task<List<UnitSummaryDto>> GetForClientAsync(Guid clientId);

    /// <summary>Every unit of every project.</summary>
    Task<List<UnitSummaryDto>> GetAllAsync();

    /// <summary>Display name for one unit.</summary>
    Task<UnitSummaryDto?> GetAsync(CashierPropertyType kind, Guid id);

    /// <summary>
    /// Display names for many units. The key is the input tuple.
    /// </summary>
    Task<Dictionary<(CashierPropertyType Kind, Guid Id), UnitSummaryDto>> NameManyAsync(
        IEnumerable<(CashierPropertyType Kind, Guid Id)> units);
}
