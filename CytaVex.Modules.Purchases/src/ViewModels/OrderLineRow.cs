using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Purchases;

namespace CytaVex.Modules.Purchases.ViewModels;

/// <summary>
/// A read-only order line in a grid, the detail part of a purchase order.
/// </summary>
public sealed class OrderLineRow(PurchaseOrderLineDto dto)
{
    /// <summary>What was ordered.</summary>
    public string Designation => dto.Designation;

    /// <summary>Quantity with its unit, exact two decimals.</summary>
    public string QuantityText => $"{dto.Quantity:N2} {dto.Unit}".Trim();

    /// <summary>Unit price in the exact money format.</summary>
    public string UnitPriceText => Money.Exact(dto.UnitPrice);

    /// <summary>VAT rate as a whole percentage, for a line's own VAT column.</summary>
    public string VatText => Percent.Format((decimal)dto.VatRate);

    /// <summary>The line total, VAT included, in the exact money format.</summary>
    public string TotalText => Money.Exact(dto.AmountInclTax);
}
