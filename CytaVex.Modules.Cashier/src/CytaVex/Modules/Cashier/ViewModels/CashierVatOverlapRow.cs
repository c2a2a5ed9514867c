/*
 * Turns a VatOverlapDto into display text: a localized line built from its number, date and two
 * amounts, plus a localized reason.
 */
using CytaVex.Accounting;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;

namespace CytaVex.Modules.Cashier.ViewModels;

public sealed class CashierVatOverlapRow
{
    public CashierVatOverlapRow(VatOverlapDto dto)
    {
        Dto = dto;
    }

    public VatOverlapDto Dto { get; }

    public string Text
    {
        get
        {
            var format = LanguageLocalizer.Instance["VatOverlapLineFormat"];
            return string.Format(format,
                string.IsNullOrWhiteSpace(Dto.Number) ? LanguageLocalizer.Instance["VatOverlapNoNumber"] : Dto.Number,
                Dto.Date.ToString("dd/MM/yyyy"),
                Money.Format(Dto.NetAmount),
                Money.Format(Dto.VatAmount));
        }
    }

    /// <summary>
    /// The resource key is the reason appended to a fixed prefix, so each Reason value needs its
    /// own localized entry.
    /// </summary>
    public string ReasonText => LanguageLocalizer.Instance["VatOverlapReason_" + Dto.Reason];
}
