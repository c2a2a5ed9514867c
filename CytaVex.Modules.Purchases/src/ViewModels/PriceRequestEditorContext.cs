// =============================================================
// Module   : Purchases
// File     : ViewModels/PriceRequestEditorContext.cs
// =============================================================
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Purchases;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Collections.ObjectModel;

namespace CytaVex.Modules.Purchases.ViewModels;

/// <summary>
/// Contexte de création/modification d'une demande de prix.
/// Edit = null → création ; Edit != null → modification de la demande fournie.
/// </summary>
public sealed record PriceRequestEditorContext(PriceRequestDto? Edit = null);

/// <summary>
/// Ligne de grille d'un onglet fournisseur : descriptif, quantité,
/// prix unitaire HT, taux de TVA.
/// </summary>
public sealed class OfferPriceEditor : ReactiveObject
{
    public Guid LineId { get; set; }
    public string Designation { get; set; } = "";
    public decimal Quantity { get; set; }

    [Reactive] public decimal UnitPrice { get; set; }
    [Reactive] public int VatRate { get; set; }

    /// <summary>
    /// Shows at most three decimals and drops trailing zeros: 2.500 → "2.5", 3 → "3". It uses the
    /// current culture's decimal separator.
    /// </summary>
    public string QuantityText => Quantity.ToString("0.###");
}

/// <summary>
/// Un onglet par fournisseur ayant reçu la demande.
/// </summary>
public sealed class OfferEditor : ReactiveObject
{
    public Guid SupplierId { get; set; }
    public string SupplierName { get; set; } = "";

    [Reactive] public bool IsReceived { get; set; }

    /// <summary>
    /// Délai en jours (nullable).
    /// </summary>
    [Reactive] public int? DelayDays { get; set; }
    [Reactive] public string Notes { get; set; } = "";

    public ObservableCollection<OfferPriceEditor> Prices { get; } = new();

    /// <summary>
    /// Each line is rounded to cents, half away from zero, before summing, so the total matches the
    /// rounded line amounts. Example: 3 × 0.335 = 1.005 → 1.01. No lines gives 0.
    /// </summary>
    public decimal TotalExclTax => Prices.Sum(p => Math.Round(p.Quantity * p.UnitPrice,
        2, MidpointRounding.AwayFromZero));

    public string TotalText => Money.Format(TotalExclTax);
}
