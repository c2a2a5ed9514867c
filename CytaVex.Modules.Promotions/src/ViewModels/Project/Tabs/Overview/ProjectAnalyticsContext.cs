/*
 * Turns analytics DTOs into display rows: each section gets a localized label, a formatted total
 * and one formatted row per dated piece. ProjectAnalyticsContext carries the project's carrier
 * reference into the analytics view model.
 */
using System.Collections.Generic;
using System.Linq;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Carriers;
using CytaVex.Chantier;
using CytaVex.Formatting;

namespace CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Overview;

/// <summary>Carrier-neutral navigation context for a project's financial analytics.</summary>
public sealed record ProjectAnalyticsContext(CarrierRef Project);

/// <summary>A dated cost or revenue line, already formatted for display.</summary>
public sealed class AnalyticsPieceRow
{
    public AnalyticsPieceRow(AnalyticsPieceDto dto)
    {
        Label = dto.Label;
        DateText = FrenchTypography.ShortDate(dto.Date);
        AmountText = Money.Format(dto.Amount);
    }

    public string Label { get; }
    public string DateText { get; }
    public string AmountText { get; }
}

/// <summary>One analytics section with its total and composition.</summary>
public sealed class AnalyticsNatureSection
{
    public AnalyticsNatureSection(AnalyticsNatureDto dto)
    {
        // The lookup key is the fixed prefix followed by the DTO key, so each new key needs a
        // matching localized entry.
        Label = LanguageLocalizer.Instance[$"AnalyticsNature{dto.Key}"];
        TotalText = Money.Format(dto.Total);
        Pieces = dto.Pieces.Select(piece => new AnalyticsPieceRow(piece)).ToList();
        // Read from the DTO's count, so an empty piece list marks the section as having no
        // composition to show.
        HasPieces = dto.Pieces.Count > 0;
    }

    public string Label { get; }
    public string TotalText { get; }
    public List<AnalyticsPieceRow> Pieces { get; }
    public bool HasPieces { get; }
}
