/*
 * Declares the site context record and the display rows for phases, milestones and phase budgets.
 * Each row wraps a construction DTO and turns its numbers and dates into localized text and brush
 * resource keys.
 */
using System;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Carriers;
using CytaVex.Chantier;
using CytaVex.Formatting;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Chantier.ViewModels;

/// <summary>Chantier transmis depuis la feuille de route chantier.</summary>
public sealed record SiteWorksContext(CarrierRef Site);

/// <summary>Ligne de phase prête à l'affichage.</summary>
public sealed class SiteWorkPhaseRow(ConstructionPhaseDto dto)
{
  public ConstructionPhaseDto Dto { get; } = dto;
  public string Name => Dto.Name;
  /// <summary>
  /// The "0.#" format keeps at most one decimal in the current culture: 42.5 gives "42.5 %", and
  /// 100 gives "100 %".
  /// </summary>
  public string ProgressText => Dto.ProgressPercent.ToString("0.#") + " %";
  public bool HasOpenTasks => Dto.OpenTaskCount > 0;
  public string OpenTasksText => Plural.Sentence(Dto.OpenTaskCount, "WorksOpenTasksOne", "WorksOpenTasksMany");

  public bool HasWeight => Dto.Weight > 0;

  public string WeightText
      => string.Format(LanguageLocalizer.Instance["WorksWeightFormat"],
          Dto.Weight.ToString("0.#"));

  public string PlanningText
      => FrenchTypography.ShortDate(Dto.PlannedStart, "…")
        + " → " + FrenchTypography.ShortDate(Dto.PlannedEnd, "…");

  public bool HasMilestones => Dto.MilestoneCount > 0;

  public string MilestonesText
      => string.Format(LanguageLocalizer.Instance["WorksMilestonesFormat"],
          Dto.ReachedMilestoneCount, Dto.MilestoneCount);

  public bool IsLate => Dto.IsLate;

  public string LateText
      => string.Format(LanguageLocalizer.Instance["DaysLateFormat"], Dto.DaysLate);

  /// <summary>
  /// Lateness is checked first, so a late phase at 100 % still gets the red brush.
  /// </summary>
  public string ProgressBrushKey => Dto.IsLate
      ? "RedBrush"
      : Dto.ProgressPercent >= 100 ? "GreenBrush" : "BlueBrush";
}

/// <summary>Jalon prêt à l'affichage.</summary>
public sealed class SiteWorkMilestoneRow(ConstructionMilestoneDto dto)
{
  public ConstructionMilestoneDto Dto { get; } = dto;
  public string Name => Dto.Name;
  public string PhaseName => Dto.PhaseName;

  public string DateText
      => FrenchTypography.ShortDate(Dto.ReachedDate ?? Dto.PlannedDate);

  public bool IsReached => Dto.IsReached;
  public bool IsOverdue => Dto.IsOverdue;

  /// <summary>
  /// Reached is checked before overdue, so a reached milestone never shows as overdue.
  /// </summary>
  public string StatusLabel => LanguageLocalizer.Instance[
      IsReached ? "MilestoneReached"
      : IsOverdue ? "MilestoneOverdue" : "MilestonePlanned"];

  public string StatusBrushKey => IsReached
      ? "GreenBrush" : IsOverdue ? "RedBrush" : "GrayBrush";
}

/// <summary>Ligne d'édition du budget par phase : budget saisi, engagé, facturé, payé et écart.</summary>
public sealed class PhaseBudgetRow : ReactiveObject
{
  /// <summary>
  /// Dto must be set at initialization. BudgetInput starts empty and is not filled from Dto in this
  /// class.
  /// </summary>
  public required PhaseBudgetRowDto Dto { get; init; }

  public Guid PhaseId => Dto.PhaseId;
  public string Name => Dto.PhaseName;

  /// <summary>Montant HT budgété, champ d'édition (vide = pas de budget).</summary>
  [Reactive] public string BudgetInput { get; set; } = string.Empty;

  public string CommittedText => Money.Exact(Dto.Committed);
  public string InvoicedText => Money.Exact(Dto.Invoiced);
  public string PaidText => Money.Exact(Dto.Paid);
  /// <summary>
  /// A null gap or gap percentage is shown as an em dash and not as zero.
  /// </summary>
  public string GapText => Dto.Gap is { } gap ? Money.Exact(gap) : "—";
  public string GapPercentText => Dto.GapPercent is { } percent ? Percent.Format((decimal)percent) : "—";
  public bool IsOverrun => Dto.IsOverrun;
  /// <summary>
  /// A null gap always gives the gray brush, whatever IsOverrun says.
  /// </summary>
  public string GapBrushKey => Dto.Gap is null ? "GrayBrush" : Dto.IsOverrun ? "RedBrush" : "GreenBrush";
}
