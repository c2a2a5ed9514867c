using CytaVex.Cashiers.Dtos;

namespace CytaVex.Cashiers;

/// <summary>Noms des tiers des opérations de caisse.</summary>
public interface ICashierPartyLookupService
{
    /// <summary>
    /// Name of a party from its kind and id.
    /// </summary>
    Task<string> NameAsync(CashierEntityType kind, Guid id);

    /// <summary>
    /// Resolves several parties in one call, keyed by kind and id.
    /// </summary>
    Task<Dictionary<(CashierEntityType Kind, Guid Id), string>> NameManyAsync(IEnumerable<(CashierEntityType Kind, Guid Id)> parties);

    /// <summary>
    /// Fills the party and unit names of the given rows in place.
    /// </summary>
    Task FillNamesAsync(IReadOnlyCollection<GetCashierDto> rows);
}
