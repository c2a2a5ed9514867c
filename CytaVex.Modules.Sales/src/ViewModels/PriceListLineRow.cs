/*
 * Wraps one price-list line for the rate sheet, turning its type and prices into display text.
 */
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Crm;
using CytaVex.Sales;

namespace CytaVex.Modules.Sales.ViewModels;

/// <summary>Eine gerenderte Preislisten-Position im Tarifblatt (Typ + Preisfelder).</summary>
public sealed class PriceListLineRow
{
    PriceListLineDto _dto;

    public PriceListLineRow(PriceListLineDto dto) => _dto = dto;

    /// <summary>
    /// With no type name, Parking kind gets the localized Parking label; every other kind gets
    /// Premise.
    /// </summary>
    public string TypeLabel => _dto.ApartmentTypeName
        ?? LanguageLocalizer.Instance[_dto.PropertyKind == PropertyKind.Parking ? "Parking" : "Premise"];

    /// <summary>
    /// A missing price shows as a dash, not zero.
    /// </summary>
    public string PricePerSqmText => _dto.PricePerSqm is { } p ? Money.Exact(p) : "—";
    public string FixedPriceText => _dto.FixedPrice is { } f ? Money.Exact(f) : "—";
}
