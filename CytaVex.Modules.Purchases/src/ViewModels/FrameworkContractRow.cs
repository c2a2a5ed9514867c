/*
 * Wraps a framework contract DTO as a read-only display row, turning its dates, amounts, percent,
 * order count and status into text and a brush key. Each property reads the DTO again on every
 * access and caches nothing.
 */
using System;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Formatting;
using CytaVex.Purchases;
using ReactiveUI;


namespace CytaVex.Modules.Purchases.ViewModels;

public sealed class FrameworkContractRow : ReactiveObject
{
    public FrameworkContractRow(FrameworkContractDto dto) => Dto = dto;
    public FrameworkContractDto Dto { get; }

    public Guid Id => Dto.Id;
    public string Number => Dto.Number;
    public string Subject => Dto.Subject;
    public string SupplierName => Dto.SupplierName;
    /// <summary>
    /// A contract with no end date shows only the start date and the arrow.
    /// </summary>
    public string PeriodText => Dto.EndDate is { } end
        ? $"{Dto.StartDate:dd/MM/yyyy} → {end:dd/MM/yyyy}"
        : $"{Dto.StartDate:dd/MM/yyyy} →";
    public string CeilingText => Money.Format(Dto.Ceiling);
    public string ConsumedText => Money.Format(Dto.Consumed);
    public string RemainingText => Money.Format(Dto.Remaining);
    /// <summary>
    /// Capped so that consumption past the ceiling, such as 130, still yields 100; PercentText
    /// keeps the uncapped value.
    /// </summary>
    public double Percent => (double)Math.Min(100m, Dto.Percent);
    public string PercentText => FrenchTypography.PercentCompact(Dto.Percent);
    public bool IsNearCeiling => Dto.IsNearCeiling;
    public string OrdersText => Plural.Sentence(Dto.OrderCount, "FrameworkOrdersOne", "FrameworkOrdersMany");
    public string StatusText => LanguageLocalizer.Instance[Dto.Status == FrameworkContractStatus.Closed ? "FrameworkStatus_Closed" : "FrameworkStatus_Active"];
    /// <summary>
    /// Closed is checked first, so a closed contract near its ceiling stays gray rather than gold.
    /// </summary>
    public string StatusBrushKey =>
        Dto.Status == FrameworkContractStatus.Closed ? "GrayBrush"
        : Dto.IsNearCeiling ? "GoldBrush"
        : "GreenBrush";
    public bool IsActive => Dto.Status == FrameworkContractStatus.Active;
}
