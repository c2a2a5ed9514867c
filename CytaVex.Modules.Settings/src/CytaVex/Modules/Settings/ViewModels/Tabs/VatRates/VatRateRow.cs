/*
 * Copies a VatRateSetting into read-only display values once, at construction, so later changes to
 * the setting do not show here.
 */
using CytaVex.Accounting;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Domain;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.VatRates;

public sealed class VatRateRow(VatRateSetting setting)
{
    public Guid Id { get; } = setting.Id;
    public string PercentText { get; } = Percent.Format(setting.Percent);
    public string Name { get; } = setting.Name;
    public string FromText { get; } = setting.EffectiveFrom.ToString("dd/MM/yyyy");
    /// <summary>
    /// A rate with no end date shows localized text instead of a date and counts as in force.
    /// </summary>
    public string ToText { get; } = setting.EffectiveTo?.ToString("dd/MM/yyyy") ?? LanguageLocalizer.Instance["VatRateStillInForce"];
    public bool IsInForce { get; } = setting.EffectiveTo is null;
}
