using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Financing;

namespace CytaVex.Apps.Module.Clients.ViewModels.Overview.Tabs;

/// <summary>
///     What the credit tab's card shows for one file — the bank, the amount asked or obtained,
///     and where that file stands.
/// </summary>
public sealed class ClientCreditRow(CreditFileDto dto)
{
    public CreditFileDto Dto { get; } = dto;

    public string Number => Dto.Number;

    /// <summary>The bank and the agency written under it on the card.</summary>
    public string BankText => string.IsNullOrEmpty(Dto.Agency)
        ? Dto.BankName
        : Dto.BankName + " — " + Dto.Agency;

    /// <summary>The designation of the apartment the application is about.</summary>
    public string ApartmentName => Dto.ApartmentName;

    /// <summary>What the client obtained when there is a decision, otherwise what is asked.</summary>
    public string AmountText => Money.Format(Dto.ApprovedAmount ?? Dto.RequestedAmount);

    /// <summary>
    /// The key is the enum name with a prefix, so a new status needs a matching "CreditFile" entry
    /// in the localization resources.
    /// </summary>
    public string StatusLabel => LanguageLocalizer.Instance[$"CreditFile{Dto.Status}"];

    /// <summary>
    /// Won and Granted share the green accent; any status not listed, including ones added later,
    /// falls back to gold.
    /// </summary>
    public string AccentBrushKey => Dto.Status switch
    {
        CreditFileStatus.Granted  => "GreenBrush",
        CreditFileStatus.Won      => "GreenBrush",
        CreditFileStatus.Refused  => "RedBrush",
        CreditFileStatus.Disbursed   => "BlueBrush",
        _                         => "GoldBrush"
    };

    /// <summary>Both halves of <see cref="AccentBrushKey" />'s chip.</summary>
    public string AccentBgKey => ChipPalette.Soft(AccentBrushKey);

    /// <summary>
    /// Both chip keys come from the one accent key, so they always change together with the status.
    /// </summary>
    public string AccentFgKey => ChipPalette.Strong(AccentBrushKey);

    /// <summary>What the advisor ought to do next on this card — nothing when answering would be guesswork.</summary>
    public string NextActionText => Dto switch
    {
        { IsConstitutionStale: true } => LanguageLocalizer.Instance["CreditNextGather"],
        { NeedsAdvisorFollowUp: true } => LanguageLocalizer.Instance["CreditNextFollowUp"],
        { Status: CreditFileStatus.Won } => LanguageLocalizer.Instance["CreditNextDisburse"],
        _ => string.Empty
    };

    /// <summary>
    /// Derived from the text, so the action is hidden whenever no case matched.
    /// </summary>
    public bool HasNextAction => !string.IsNullOrEmpty(NextActionText);
}
