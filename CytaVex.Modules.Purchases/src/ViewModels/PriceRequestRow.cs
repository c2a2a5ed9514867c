using System;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Purchases;

namespace CytaVex.Modules.Purchases.ViewModels;

/// <summary>One request for quotation in the list.</summary>
public sealed class PriceRequestRow
{
    public PriceRequestRow(PriceRequestDto dto) => Dto = dto;

    public PriceRequestDto Dto { get; }

    public Guid Id => Dto.Id;
    public string Number => Dto.Number;
    public string Subject => Dto.Subject;
    public string DateText => Dto.CreationTime.ToString("dd/MM/yyyy");
    public string DueText => Dto.DueDate?.ToString("dd/MM/yyyy") ?? "—";

    /// <summary>Offers received out of the suppliers consulted, e.g. "2 / 3".</summary>
    public string OffersText => $"{Dto.OffersReceived} / {Dto.SuppliersConsulted}";

    public string AwardText => Dto.AwardedSupplierName ?? "—";

    public string StatusText => LanguageLocalizer.Instance["PriceRequestStatus_" + Dto.Status];

    public string StatusBrushKey => Dto.Status switch
    {
        PriceRequestStatus.Draft => "BlueBrush",
        PriceRequestStatus.Awarded => "GreenBrush",
        _ => "GrayBrush"
    };

    /// <summary>An awarded request is frozen: the service refuses to delete it.</summary>
    public bool CanDelete => Dto.Status != PriceRequestStatus.Awarded;
}
