/*
 * Wraps one fixed-asset record for display, turning its date, cost, duration and disposal state
 * into formatted text and a brush key. Each text property is recomputed from the record on every
 * read, and the status and brush both switch on the disposed flag.
 */
using System;
using CytaVex.Accounting;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using ReactiveUI;

namespace CytaVex.Modules.Accounting.ViewModels;

public sealed class FixedAssetRow : ReactiveObject
{
    public FixedAssetRow(FixedAssetDto dto)
    {
        Dto = dto;
    }

    public FixedAssetDto Dto { get; }

    public Guid Id => Dto.Id;
    public string Label => Dto.Label;
    public string AcquisitionText => Dto.AcquisitionDate.ToString("dd/MM/yyyy");
    public string CostText => Money.Format(Dto.Cost);
    public string DurationText => Plural.Sentence(Dto.DurationYears, "AssetYearsOne", "AssetYearsMany");

    public string NetBookValueText
    {
        get
        {
            // Depreciation runs only through the previous calendar year, so the current year is
            // not deducted; e.g. a cost of 1000 with 400 accumulated shows 600. A disposed asset
            // always shows zero.
            var accumulated = CytaVex.Accounting.Depreciation.CumulatedThrough(
                Dto.Cost, Dto.DurationYears, Dto.AcquisitionDate, DateTime.Today.Year - 1);
            return Money.Format(Dto.IsDisposed ? 0m : Dto.Cost - accumulated);
        }
    }

    public bool IsDisposed => Dto.IsDisposed;

    public string StatusText => Dto.IsDisposed
        ? string.Format(LanguageLocalizer.Instance["AssetDisposedOnFormat"],
            Dto.DisposedAt?.ToString("dd/MM/yyyy"))
        : LanguageLocalizer.Instance["AssetInService"];

    public string StatusBrushKey => Dto.IsDisposed ? "GrayBrush" : "GreenBrush";
}
