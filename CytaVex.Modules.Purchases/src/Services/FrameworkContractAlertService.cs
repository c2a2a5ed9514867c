/*
 * Turns framework contracts flagged as near their ceiling into shell notifications. Each one is
 * titled with the contract number and supplier, and carries a localized percentage message and the
 * remaining amount formatted as money.
 */
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Modularity;
using CytaVex.Purchases;

namespace CytaVex.Modules.Purchases.Services;

/// <summary>Avertissements cadre proches du plafond : affichés comme alertes (cloche du shell).</summary>
public class FrameworkContractAlertService(IFrameworkContractService contracts) : IShellNotificationProvider
{
    public async Task<IReadOnlyList<ShellNotification>> GetNotificationsAsync()
    {
        var loc = LanguageLocalizer.Instance;
        var all = await contracts.GetAllAsync(false);
        return all.Where(c => c.IsNearCeiling)
            .Select(c => new ShellNotification(
                $"{c.Number} — {c.SupplierName}",
                string.Format(loc["FrameworkNearCeilingFormat"], c.Percent.ToString("0.#", loc.Culture)),
                Money.Format(c.Remaining)))
            .ToList();
    }
}
