using CytaVex.Authorization;

namespace CytaVex.Accounting;

/// <summary>Taux de TVA par période : résout les taux actifs à une date donnée.</summary>
public interface IVatRateService
{
    /// <summary>Taux actifs à une date donnée.</summary>
    Task<IReadOnlyList<int>> GetRatesOnAsync(DateTime date);

    /// <summary>
    /// Reads every VAT rate setting, active or retired.
    /// </summary>
    Task<List<VatRateSetting>> GetAllAsync();

    /// <summary>
    /// Adding a rate requires the Settings permission; it applies from the given date.
    /// </summary>
    [RequiresPermission("Permissions.Settings.Settings")]
    Task<VatRateSetting> AddAsync(int percent, string name, DateTime effectiveFrom);

    /// <summary>
    /// Retiring a rate requires the Settings permission; the given day is the last day it applies.
    /// </summary>
    [RequiresPermission("Permissions.Settings.Settings")]
    Task RetireAsync(Guid id, DateTime lastDay);
}
