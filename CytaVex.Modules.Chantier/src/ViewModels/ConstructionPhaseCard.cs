/*
 * Wraps one phase DTO for display on the tasks page. Planning, weight, milestones, lateness and
 * correction texts are read straight from the DTO, while the progress percentage is an editable
 * copy. Edits to that copy are reported to the owning page through the callback, which receives
 * the card itself. The DTO is never written here, so it keeps the stored percentage that every
 * edit is compared against.
 */
using System;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Chantier;
using CytaVex.Formatting;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Chantier.ViewModels;

/// <summary>
/// One phase card of the tasks page: progress input, correction form (a lowered percentage needs a
/// reason), planning, weight, milestones and lateness.
/// </summary>
public sealed class ConstructionPhaseCard : ReactiveObject
{
    /// <summary>
    /// Supplied by the page and called with this card whenever its percentage differs from the
    /// stored one.
    /// </summary>
    private readonly Action<ConstructionPhaseCard> _progressChanged;

    public ConstructionPhaseCard(ConstructionPhaseDto dto, Action<ConstructionPhaseCard> progressChanged)
    {
        Dto = dto;
        // The copy is set before the subscription below. The subscription's first emission
        // therefore sees a value equal to the DTO and does not call back.
        ProgressPercent = dto.ProgressPercent;
        _progressChanged = progressChanged;
        // Only an edit of the percentage after the card is built goes to the page.
        this.WhenAnyValue(c => c.ProgressPercent)
            .Subscribe(_ =>
            {
                // ProgressValue is derived from ProgressPercent, so its change must be raised by
                // hand for controls bound to it.
                this.RaisePropertyChanged(nameof(ProgressValue));
                // The comparison is always with the stored value. With Dto at 40, typing 55
                // notifies the page, and typing 40 again does not.
                if (ProgressPercent != Dto.ProgressPercent) _progressChanged(this);
            });
    }

    public ConstructionPhaseDto Dto { get; }
    public Guid Id => Dto.Id;
    public string Name => Dto.Name;
    public int Order => Dto.Order;

    [Reactive] public decimal ProgressPercent { get; set; }
    /// <summary>
    /// The same percentage as a double, for controls that take double values.
    /// </summary>
    public double ProgressValue => (double)ProgressPercent;
    [Reactive] public bool IsCorrecting { get; set; }
    [Reactive] public string CorrectionReasonInput { get; set; } = string.Empty;

    public string OpenTaskCountText =>
        Plural.Sentence(Dto.OpenTaskCount, "WorksOpenTasksOne", "WorksOpenTasksMany");

    /// <summary>
    /// One date is enough to show planning; the missing side reads "…" in PlanningText.
    /// </summary>
    public bool HasPlanning => Dto.PlannedStart is not null || Dto.PlannedEnd is not null;
    public string PlanningText => FrenchTypography.ShortDate(Dto.PlannedStart, "…")
        + " → " + FrenchTypography.ShortDate(Dto.PlannedEnd, "…");

    /// <summary>
    /// A zero or negative weight hides the weight text.
    /// </summary>
    public bool HasWeight => Dto.Weight > 0;
    public string WeightText =>
        string.Format(LanguageLocalizer.Instance["WorksWeightFormat"], Dto.Weight.ToString("0.#"));

    public bool HasMilestones => Dto.MilestoneCount > 0;
    public string MilestoneText => string.Format(LanguageLocalizer.Instance["WorksMilestonesFormat"],
        Dto.ReachedMilestoneCount, Dto.MilestoneCount);

    public bool IsLate => Dto.IsLate;
    public string LateBackgroundKey => "RedBackgroundBrush";
    public string LateBrushKey => "RedBrush";
    public string LateText => string.Format(LanguageLocalizer.Instance["DaysLateFormat"], Dto.DaysLate);

    /// <summary>
    /// A reason made only of white space counts as no correction, and CorrectionText is then empty.
    /// </summary>
    public bool HasCorrection => !string.IsNullOrWhiteSpace(Dto.ProgressCorrectionReason);
    public string CorrectionText => HasCorrection
        ? string.Format(LanguageLocalizer.Instance["PhaseCorrectionFormat"], Dto.ProgressCorrectionReason)
        : string.Empty;
}
