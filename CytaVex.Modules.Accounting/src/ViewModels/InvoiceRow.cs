using CytaVex.Accounting;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;

namespace CytaVex.Modules.Accounting.ViewModels;

/// <summary>A status choice of the invoice list filter; a null value stands for all statuses.</summary>
public sealed record InvoiceStatusOption(InvoiceStatus? Value, string Label);

/// <summary>An invoice of the list, with its order number and, for a purchase, its payable due.</summary>
public sealed class InvoiceRow(InvoiceDto dto, string? orderNumber, Guid? payableDueId)
{
    public InvoiceDto Dto { get; } = dto;
    public string? OrderNumber { get; } = orderNumber;
    public Guid? PayableDueId { get; } = payableDueId;

    /// <summary>Legal number, <c>—</c> while the draft is not issued.</summary>
    public string Number => string.IsNullOrEmpty(Dto.Number) ? "—" : Dto.Number;
    public string DateText => Dto.Date.ToString("dd MMM yyyy", LanguageLocalizer.Instance.Culture);
    public string ClientName => Dto.ClientName;
    public string SupplierReference => Dto.SupplierReference;
    public bool HasSupplierReference => !string.IsNullOrWhiteSpace(Dto.SupplierReference);
    public string TotalText => Money.Exact(Dto.TotalInclTax);
    public string TaxText => Money.Exact(Dto.TotalTax);
    public string OutstandingText => Money.Exact(Dto.Outstanding);

    public bool IsSale => Dto.Direction == InvoiceDirection.Sale;
    public bool IsDraft => Dto.Status == InvoiceStatus.Draft;
    public bool IsIssued => Dto.Status == InvoiceStatus.Issued;
    public bool CanIssue => IsDraft;

    /// <summary>An issued purchase with a payable due and something left to pay.</summary>
    public bool CanSettle => !IsSale && IsIssued && PayableDueId is not null && Dto.Outstanding > 0;

    /// <summary>A purchase tied to an order has situations reconciled against it.</summary>
    public bool CanShowSituations => !IsSale && Dto.PurchaseOrderId is not null;

    public string StatusLabel => LanguageLocalizer.Instance[$"Invoice{Dto.Status}"];

    public string AccentBrushKey =>
        Dto.Status switch
        {
            InvoiceStatus.Draft => "GrayBrush",
            InvoiceStatus.Issued => "BlueBrush",
            InvoiceStatus.Paid => "GreenBrush",
            _ => "RedBrush"
        };

    public string AccentBgKey => ChipPalette.Soft(AccentBrushKey);
    public string AccentFgKey => ChipPalette.Strong(AccentBrushKey);
}
