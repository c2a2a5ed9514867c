/*
 * Turns one validation request into display-ready cells for a grid. Missing names become a dash,
 * dates and percentages go through the French formatting helpers, and the status yields a
 * localized label plus soft and strong chip colour keys.
 */
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Formatting;
using CytaVex.Validations;

namespace CytaVex.Modules.Sales.ViewModels;

/// <summary>
/// Wraps a <see cref="ValidationRequestDto"/> for display in a DataGrid.
/// Pre-formats dates and amounts so the AXAML stays declarative.
/// </summary>
public sealed class QuoteValidationRow
{
    public QuoteValidationRow(ValidationRequestDto dto)
    {
        Dto = dto;
    }

    public ValidationRequestDto Dto { get; }

    public string RequesterName =>
        string.IsNullOrWhiteSpace(Dto.RequesterName) ? "—" : Dto.RequesterName!;

    public string SubmittedText => FrenchTypography.ShortDate(Dto.SubmittedAt);

    public string ValueText => FrenchTypography.PercentCompact(Dto.Value);

    public string ThresholdText => FrenchTypography.PercentCompact(Dto.ThresholdAtSubmission);

    /// <summary>
    /// The key is built from the enum name, so Approved looks up ValidationStatus_Approved.
    /// </summary>
    public string StatusLabel =>
        LanguageLocalizer.Instance[$"ValidationStatus_{Dto.Status}"];

    /// <summary>
    /// Approved maps to green, Rejected to red, and every other status to gold.
    /// </summary>
    public string StatusBrushKey => Dto.Status switch
    {
        ValidationStatus.Approved => "GreenBrush",
        ValidationStatus.Rejected => "RedBrush",
        _ => "GoldBrush"
    };

    public string StatusBgKey => ChipPalette.Soft(StatusBrushKey);

    public string StatusFgKey => ChipPalette.Strong(StatusBrushKey);

    public string DecidedByName =>
        string.IsNullOrWhiteSpace(Dto.DecidedByName) ? "—" : Dto.DecidedByName!;

    /// <summary>
    /// A dash is passed as the fallback, matching the empty-name columns.
    /// </summary>
    public string DecidedText => FrenchTypography.ShortDate(Dto.DecidedAt, fallback: "—");

    public string Reason => Dto.DecisionReason ?? string.Empty;

    /// <summary>
    /// Tests the raw reason, so a whitespace-only reason gives a non-empty Reason yet HasReason
    /// false.
    /// </summary>
    public bool HasReason => !string.IsNullOrWhiteSpace(Dto.DecisionReason);
}
