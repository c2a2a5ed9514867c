using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Purchases;

namespace CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Purchases;

/// <summary>Ligne de PO projet.</summary>
public sealed partial class ProjectOrderRow(PurchaseOrderDto dto)
{
    public PurchaseOrderDto Dto { get; } = dto;
    public string Number => string.IsNullOrEmpty(Dto.Number) ? "—" : Dto.Number;
    public string Subject => Dto.Subject;
    public string SupplierName => Dto.SupplierName ?? string.Empty;
    /// <summary>
    /// Total of this PO alone. The amendment chain's cumulated total appears in AmendmentsSummary.
    /// </summary>
    public string TotalText => Money.Exact(Dto.TotalInclTax);
    /// <summary>
    /// Also feeds RemainingText: a 12,000 total with 9,500 invoiced leaves 2,500. Invoicing more
    /// than the total gives a negative amount.
    /// </summary>
    public string InvoicedText => Money.Exact(Dto.InvoicedTotal);

    /// <summary>Libellé localisé de l'état <see cref="PurchaseOrderDto.Status" />.</summary>
    public string StatusLabel => LanguageLocalizer.Instance["PoStatus" + Dto.Status];

    /// <summary>Date d'émission (<see cref="PurchaseOrderDto.SentAt" />), sinon date de création à défaut.</summary>
    public string DateText => (Dto.SentAt ?? Dto.CreationTime).ToString("dd MMM yyyy", LanguageLocalizer.Instance.Culture);

    /// <summary>Reste du (<c>TotalInclTax − InvoicedTotal</c>) — total TTC du PO moins ce qui a été facturé.</summary>
    public string RemainingText => Money.Exact(Dto.TotalInclTax - Dto.InvoicedTotal);
    /// <summary>
    /// A whitespace-only name counts as no allocation.
    /// </summary>
    public bool HasAllocation => !string.IsNullOrWhiteSpace(Dto.AllocationName);
    public string AllocationName => Dto.AllocationName ?? string.Empty;

    public bool IsAmendment => Dto.AmendmentOfId is not null;

    /// <summary>« Avenant de … » pour un avenant, vide pour un PO initial.</summary>
    public string AmendmentText => IsAmendment ? LanguageLocalizer.Instance["PoAmendmentOf"] + " " + (Dto.AmendmentOfNumber ?? "—") : string.Empty;

    /// <summary>Résumé de la chaîne d'avenants : nombre d'avenants et total cumulé.</summary>
    public bool HasAmendments => Dto.AmendmentNumbers.Count > 0;
    /// <summary>
    /// The format receives the pluralized count as {0} and the cumulated incl.-tax total as {1}.
    /// </summary>
    public string AmendmentsSummary => HasAmendments
        ? string.Format(LanguageLocalizer.Instance["PoAmendmentsSummaryFormat"], Plural.Format(Dto.AmendmentNumbers.Count, "CountAmendmentOne", "CountAmendmentMany"), Money.Exact(Dto.CumulatedTotalInclTax))
        : string.Empty;
    /// <summary>
    /// Values are theme resource keys. Accepted and Refused share gold, and any unlisted status
    /// falls back to red.
    /// </summary>
    public string AccentBrushKey => Dto.Status switch
    {
        PurchaseOrderStatus.Pending => "GrayBrush",
        PurchaseOrderStatus.Accepted => "GoldBrush",
        PurchaseOrderStatus.Invoiced => "BlueBrush",
        PurchaseOrderStatus.Refused => "GoldBrush",
        PurchaseOrderStatus.Cancelled => "GreenBrush",
        _ => "RedBrush"
    };
    /// <summary>
    /// The chip keys derive from the accent key, so changing the switch recolors the chip too.
    /// </summary>
    public string AccentBgKey => ChipPalette.Soft(AccentBrushKey);
    public string AccentFgKey => ChipPalette.Strong(AccentBrushKey);
}

/// <summary>Filtre d'état PO projet — <c>null</c> = tous les états.</summary>
public sealed record ProjectOrderStatusOption(PurchaseOrderStatus? Value, string Label)
{
    /// <summary>The project's orders in this state; all of them for the « Tous » option.</summary>
    public long Count { get; private set; }

    public void Refresh(IReadOnlyDictionary<PurchaseOrderStatus, long> counts) =>
        Count = Value is { } status ? counts.GetValueOrDefault(status) : counts.Values.Sum();
}
