using CytaVex.Apps.MVVM.Services.Data;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Reactive.Linq;

namespace CytaVex.Modules.Purchases.ViewModels;

/// <summary>Position editable d'une facture fournisseur.</summary>
public sealed class PurchaseLineEditor : ReactiveObject
{
    public event Action? Recalculated;

    /// <summary>Line extracted from the invoice file.</summary>
    [Reactive] public bool IsFromDocument { get; set; }
    /// <summary>The supplier's lines are not contiguous.</summary>
    [Reactive] public bool HasGap { get; set; }

    [Reactive] public string Designation { get; set; }
    [Reactive] public decimal Quantity { get; set; }
    [Reactive] public string Unit { get; set; }
    [Reactive] public decimal UnitPrice { get; set; }
    [Reactive] public int VatRate { get; set; }

    public PurchaseLineEditor()
    {
        // These defaults are set before the subscriptions exist, so they never count as edits.
        Designation = string.Empty; Quantity = 1; Unit = string.Empty; VatRate = 19;
        // AmountExclTax is computed, so its text change is raised by hand. Skip(1) drops the value
        // emitted on subscribing.
        this.WhenAnyValue(x => x.Quantity, x => x.UnitPrice, x => x.VatRate)
            .Skip(1).Subscribe(_ => { this.RaisePropertyChanged(nameof(AmountText)); Recalculated?.Invoke(); });
        // Modify an extracted text → exceptional: treated as manual entry (no longer counts as a document line)
        this.WhenAnyValue(x => x.Designation, x => x.Quantity, x => x.Unit, x => x.UnitPrice, x => x.VatRate)
            .Skip(1).Subscribe(_ => { IsFromDocument = false; HasGap = false; });
    }

    /// <summary>
    /// Midpoints round away from zero: 3 × 2.345 = 7.035 gives 7.04, and -7.035 gives -7.04.
    /// </summary>
    public decimal AmountExclTax => Math.Round(Quantity * UnitPrice, 2, MidpointRounding.AwayFromZero);
    public string AmountText => Money.Exact(AmountExclTax);
}
