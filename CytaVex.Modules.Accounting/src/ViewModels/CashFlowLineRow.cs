using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Treasury;

namespace CytaVex.Modules.Accounting.ViewModels;

/// <summary>
/// Presentation row for one dated cash-flow line — unsigned amount + an IsInflow flag so the view
/// colours it green (in) / red (out) instead of a leading minus.
/// The label localises the source reason and pre-joins it with any free-form detail.
/// </summary>
public sealed class CashFlowLineRow : ReactiveUI.ReactiveObject
{
    public CashFlowLineRow(CashFlowLineDto dto) => Dto = dto;

    public CashFlowLineDto Dto { get; }

    public string DateText   => Dto.Date.ToString("dd/MM", LanguageLocalizer.Instance.Culture);
    /// <summary>
    /// Sign is dropped here; IsInflow and AmountBrushKey carry direction, so both must stay in step
    /// with this.
    /// </summary>
    public string AmountText => Money.Format(System.Math.Abs(Dto.Amount));   // sign conveyed by colour, not "-"
    /// <summary>
    /// Zero counts as inflow, so a zero amount is coloured green, never red.
    /// </summary>
    public bool IsInflow     => Dto.Amount >= 0m;
    public string AmountBrushKey => IsInflow ? "GreenBrush" : "RedBrush";
    public string PartyName  => Dto.PartyName;
    /// <summary>
    /// Resource key is "CashFlowSource_" plus the source value; the detail is appended after one
    /// space only when non-blank.
    /// </summary>
    public string Label =>
        LanguageLocalizer.Instance["CashFlowSource_" + Dto.Source]
        + (string.IsNullOrWhiteSpace(Dto.Label) ? "" : " " + Dto.Label);
    public bool IsOverdue    => Dto.IsOverdue;
    public bool IsEstimated  => Dto.IsEstimated;
    /// <summary>
    /// Needs both a non-blank kind and a non-empty id.
    /// </summary>
    public bool CanOpen      => !string.IsNullOrWhiteSpace(Dto.EntityKind) && Dto.EntityId != System.Guid.Empty;
}
