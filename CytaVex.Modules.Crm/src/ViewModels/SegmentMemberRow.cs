using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Crm;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Crm.ViewModels;

/// <summary>One member of the current audience. IsSelected is the opt-in passed to the handoffs —
/// the SOP's "select / filter the set you act on".</summary>
public sealed class SegmentMemberRow(SegmentMemberDto dto) : ReactiveObject
{
    public SegmentMemberDto Dto { get; } = dto;
    [Reactive] public bool IsSelected { get; set; }

    public string? FullName => Dto.FullName;
    public string? Phone => Dto.Phone;
    public string? Email => Dto.Email;
    /// <summary>
    /// A whitespace-only address counts as no email.
    /// </summary>
    public bool HasEmail => !string.IsNullOrWhiteSpace(Dto.Email);
    public string StatusText => LanguageLocalizer.Instance[Dto.Status.ToString()];

    /// <summary>Localized recency label from the latest interaction.</summary>
    public string? LastContactText
    {
        get
        {
            var loc = LanguageLocalizer.Instance;
            if (Dto.LastInteractionAt is not { } last) return loc["NeverContacted"];
            // This counts calendar days by date, not elapsed hours: contact at 23:00 yesterday
            // viewed at 01:00 gives 1. Future timestamps give zero or less and read as Today.
            var days = (int)(DateTime.Now.Date - last.Date).TotalDays;
            return days <= 0 ? loc["Today"] : days == 1 ? loc["Yesterday"] : $"{days} {loc["DaysAgo"]}";
        }
    }

    /// <summary>PB-N's filter lever — 90+ days with no contact.</summary>
    public bool IsCold => Dto.LastInteractionAt is not { } last
                          || (DateTime.Now.Date - last.Date).TotalDays >= 90;
}
