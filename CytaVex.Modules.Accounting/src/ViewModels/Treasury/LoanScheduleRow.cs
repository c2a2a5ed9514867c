/*
 * Converts one loan schedule DTO into display text once, in the constructor: the date as
 * day/month/year, amounts via Money.Format, and a localized state label with a matching brush key.
 * All properties are get-only, so a row never changes after construction.
 */
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Treasury;

namespace CytaVex.Modules.Accounting.ViewModels.Treasury;

/// <summary>Presentation wrapper for one loan schedule row.</summary>
public sealed class LoanScheduleRow
{
    public LoanScheduleRow(LoanScheduleRowDto dto)
    {
        Number = dto.Number;
        DateText = dto.Date.ToString("dd/MM/yyyy");
        OpeningText = Money.Format(dto.OpeningBalance);
        InterestText = Money.Format(dto.Interest);
        // A zero principal or total shows a dash, not a formatted zero; the other amounts are
        // formatted even when zero.
        PrincipalText = dto.Principal == 0m ? "—" : Money.Format(dto.Principal);
        TotalText = dto.Total == 0m ? "—" : Money.Format(dto.Total);
        ClosingText = Money.Format(dto.ClosingBalance);
        IsDeferral = dto.IsDeferral;
        IsPosted = dto.IsPosted;
        // Posted takes precedence: a posted deferral row gets the posted label here and GreenBrush
        // below.
        StateText = LanguageLocalizer.Instance[dto.IsPosted ? "LoanPosted"
            : dto.IsDeferral ? "LoanDeferralRow" : "LoanPlanned"];
        StateBrushKey = dto.IsPosted ? "GreenBrush"
            : dto.IsDeferral ? "GoldBrush" : "GrayBrush";
    }

    public int Number { get; }
    public string DateText { get; }
    public string OpeningText { get; }
    public string InterestText { get; }
    public string PrincipalText { get; }
    public string TotalText { get; }
    public string ClosingText { get; }
    public bool IsDeferral { get; }
    public bool IsPosted { get; }
    public string StateText { get; }
    public string StateBrushKey { get; }
}
