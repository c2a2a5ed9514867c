using CytaVex.Ai;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using JetBrains.Annotations;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.Ai;

/// <summary>
/// One usage breakdown: the read plus the heading's translation key.
/// </summary>
public sealed record AiUsageBreakdown(string LabelKey, Func<IAiUsageAppService, Task<List<AiUsageRowDto>>> Read)
{
    /// <summary>
    /// The label is looked up on every read, so it follows the current language.
    /// </summary>
    public string Label => LanguageLocalizer.Instance[LabelKey];
}

/// <summary>One breakdown row, formatted for the billing tables.</summary>
[UsedImplicitly]
public sealed class AiUsageRow(AiUsageRowDto dto)
{
    public string Label => dto.Purpose;
    public string CallsText => dto.Calls.ToString(LanguageLocalizer.Instance.Culture);

    /// <summary>Failures are shown only when present.</summary>
    public string FailuresText => dto.Failures is 0 ? "—" : dto.Failures.ToString(LanguageLocalizer.Instance.Culture);

    /// <summary>
    /// N0 adds group separators and drops decimals, so 1234567 shows as "1,234,567" in an English
    /// culture.
    /// </summary>
    public string TokensText => dto.TotalTokens.ToString("N0", LanguageLocalizer.Instance.Culture);
    /// <summary>
    /// A missing rate shows the same dash as zero failures.
    /// </summary>
    public string AcceptanceText => dto.AcceptanceRate is decimal rate ? Percent.Format(rate, 1) : "—";
}
