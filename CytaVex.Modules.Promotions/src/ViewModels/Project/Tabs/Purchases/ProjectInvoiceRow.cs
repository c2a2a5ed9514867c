using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Purchases;

namespace CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Purchases;

/// <summary>Ligne de facture reçue du projet.</summary>
public sealed class ProjectInvoiceRow(UnattachedInvoiceDto dto)
{
    public UnattachedInvoiceDto Dto { get; } = dto;
    public string Number => string.IsNullOrEmpty(Dto.Number) ? "—" : Dto.Number;
    public string SupplierName => Dto.SupplierName ?? string.Empty;
    public string DateText => Dto.Date.ToString("dd MMM yyyy", LanguageLocalizer.Instance.Culture);
    public string TotalText => Money.Exact(Dto.TotalInclTax);
    public string StateLabel => LanguageLocalizer.Instance[Dto.IsDraft ? "InvoiceDraft" : "InvoiceIssued"];
}

/// <summary>Filtre d'état des factures — <c>null</c> = tous les états, sinon le drapeau brouillon.</summary>
public sealed record ProjectInvoiceStateOption(bool? Value, string Label);
