using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Purchases;

namespace CytaVex.Modules.Purchases.ViewModels;

/// <summary>
/// Ligne d'une facture fournisseur non rattachée : pré-formate le N°
/// (libellé « brouillon » sans numéro), la date et le total TTC.
/// </summary>
public sealed class OrderInvoiceRow
{
    public OrderInvoiceRow(UnattachedInvoiceDto dto) => Dto = dto;

    public UnattachedInvoiceDto Dto { get; }

    /// <summary>
    /// A whitespace-only number counts as missing and shows the draft label, independently of
    /// IsDraft.
    /// </summary>
    public string NumberText => string.IsNullOrWhiteSpace(Dto.Number)
        ? LanguageLocalizer.Instance["InvoiceDraft"]
        : Dto.Number!;

    public string DateText => Dto.Date.ToString("dd MMM yyyy", LanguageLocalizer.Instance.Culture);

    public string TotalText => Money.Exact(Dto.TotalInclTax);

    public bool IsDraft => Dto.IsDraft;
}
