/*
 * Wraps one ledger review alert for display, with its date, amount and severity formatted for the
 * view. It also holds the reactive state of an inline justification the user may type. Severity
 * picks both a localized label and a brush key.
 */
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Modules.Accounting.Services;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Accounting.ViewModels;

/// <summary>One alert of the ledger review, with its inline justification.</summary>
public sealed class ReviewAlertRow(ReviewAlertDto dto) : ReactiveObject
{
    public ReviewAlertDto Dto { get; } = dto;
    public string Message => Dto.Message;
    public string EntryCitation => Dto.EntryCitation;
    public string DateText => Dto.Date.ToString("dd/MM/yyyy");
    public string AmountText => Money.Exact(Dto.Amount);
    public string SeverityLabel => LanguageLocalizer.Instance["ReviewSeverity" + Dto.Severity];
    /// <summary>
    /// Critical maps to red and Check to gold; any other severity falls back to gray.
    /// </summary>
    public string SeverityBrushKey => Dto.Severity switch
    {
        ReviewSeverity.Critical => "RedBrush",
        ReviewSeverity.Check => "GoldBrush",
        _ => "GrayBrush"
    };

    /// <summary>
    /// Whether the justification editor is open for this alert, and the text typed into it.
    /// </summary>
    [Reactive] public bool IsJustifying { get; set; }
    [Reactive] public string Comment { get; set; } = string.Empty;
}
