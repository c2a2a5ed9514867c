/*
 * Wraps a cash-flow bucket record for a table row, exposing its amounts as formatted text and its
 * balance and net signs as warning flags and brush keys. It also holds one row object per child
 * line and an expansion flag.
 */
using System.Collections.ObjectModel;
using System.Linq;

using CytaVex.Treasury;

using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;

using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Accounting.ViewModels;

/// <summary>
/// Ligne du tableau : un bucket (période) avec son solde + les lignes additionnelles
/// (charges, taxes, remboursements...) qui composent in/out du bucket.
/// Toggle <see cref="IsExpanded"/> = toggle visibilité des lignes.
/// </summary>
public sealed class CashFlowBucketRow : ReactiveUI.ReactiveObject {
    public CashFlowBucketRow ( CashFlowBucketDto dto ) {
        Dto = dto;
        // The child rows are created once, here. Later changes to dto.Lines do not appear in this
        // collection.
        Lines = new ObservableCollection<CashFlowLineRow>(
            dto.Lines.Select(line => new CashFlowLineRow(line))
        );
    }

    public CashFlowBucketDto Dto { get; }
    /// <summary>
    /// Weekly buckets get a localized prefix in front of their label.
    /// </summary>
    public string Label => Dto.IsWeekly
        ? LanguageLocalizer.Instance["CashFlowWeekPrefix"] + Dto.Label
        : Dto.Label;
    public string RangeText => $"{Dto.Start:dd/MM} → {Dto.End:dd/MM}";
    public string InflowsText => Money.Format (Dto.Inflows);
    public string OutflowsText => Money.Format (Dto.Outflows);
    public string NetText => Money.Format (Dto.Net);
    public string BalanceText => Money.Format (Dto.ClosingBalance);
    public string CautiousBalanceText => Money.Format (Dto.CautiousClosingBalance);
    public bool IsNegative => Dto.ClosingBalance < 0m;
    /// <summary>
    /// True only when the regular balance is zero or positive. Example: closing 100 with cautious
    /// -50 gives true; closing -10 gives false.
    /// </summary>
    public bool IsCautiousNegative => Dto.CautiousClosingBalance < 0m && !IsNegative;
    public string BalanceBrushKey => IsNegative ? "RedBrush" : "BlackVeryCloseToBlueBrush";
    /// <summary>
    /// A net of exactly zero counts as green.
    /// </summary>
    public string NetBrushKey => Dto.Net >= 0m ? "GreenBrush" : "RedBrush";
    public bool HasLines => Dto.Lines.Count > 0;

    public ObservableCollection<CashFlowLineRow> Lines { get; }

    [Reactive] public bool IsExpanded { get; set; }
}
