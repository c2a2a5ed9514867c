/*
 * Wraps a purchase order DTO as a display row, turning its fields into text.
 */
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Purchases;

namespace CytaVex.Apps.Module.Suppliers.ViewModels;

public sealed class SupplierOrderRow
{
    public SupplierOrderRow(PurchaseOrderDto dto) => Dto = dto;

    public PurchaseOrderDto Dto { get; }

    public string Number => !string.IsNullOrEmpty(Dto.Number) ? Dto.Number : "—";
    public string Subject => Dto.Subject;
    public string TotalText => Money.Exact(Dto.TotalInclTax);
    public string AllocationText => Dto.AllocationName ?? "—";

    /// <summary>
    /// The localization key is "PoStatus" joined with the status value.
    /// </summary>
    public string StatusLabel => LanguageLocalizer.Instance["PoStatus" + Dto.Status];
}
