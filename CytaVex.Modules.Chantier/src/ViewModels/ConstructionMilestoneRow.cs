using System;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Chantier;

namespace CytaVex.Modules.Chantier.ViewModels;

/// <summary>
/// One milestone row of a worksite timeline, with its inline "mark reached" editor.
///
/// <para>
/// Owns the reach-input lifecycle: <see cref="IsReaching"/>/
/// <see cref="ReachedInput"/> drive the inline editor visibility (collapsed by
/// default; the input is pre-filled with today).
/// </para>
/// </summary>
public sealed class ConstructionMilestoneRow : ReactiveObject
{
    /// <summary>
    /// Wrap a milestone with a collapsed reach input set to today.
    /// </summary>
    /// <param name="dto">The milestone row.</param>
    public ConstructionMilestoneRow(ConstructionMilestoneDto dto)
    {
        // Today is read once, when the row is built, so a row created before midnight still offers
        // the previous day. The value is nullable, so the editor can hold no date at all.
        ReachedInput = DateTime.Today;
        // Dto is get-only and the getters derived from it raise no change notification, so a row
        // shows the milestone state it was created with.
        Dto = dto;
    }

    /// <summary>
    /// Gets the underlying milestone row.
    /// </summary>
    public ConstructionMilestoneDto Dto { get; }

    /// <summary>
    /// Gets the milestone id.
    /// </summary>
    public Guid Id => Dto.Id;

    /// <summary>
    /// Gets the milestone name.
    /// </summary>
    public string Name => Dto.Name;

    /// <summary>
    /// Gets the phase label.
    /// </summary>
    public string PhaseName => Dto.PhaseName;

    /// <summary>
    /// Gets the planned date, French-formatted.
    /// </summary>
    public string PlannedText => Dto.PlannedDate.ToString("dd/MM/yyyy");

    /// <summary>
    /// Gets a value indicating whether the milestone is reached.
    /// </summary>
    public bool IsReached => Dto.IsReached;

    /// <summary>
    /// Gets the reach date, French-formatted; empty when not reached.
    /// </summary>
    public string ReachedText => Dto.ReachedDate?.ToString("dd/MM/yyyy") ?? string.Empty;

    /// <summary>
    /// Gets a value indicating whether the milestone is past its planned date and not reached.
    /// </summary>
    public bool IsOverdue => Dto.IsOverdue;

    /// <summary>
    /// Gets the brush key of the status dot.
    /// </summary>
    public string DotBrushKey
    {
        get
        {
            // Reached is tested before overdue, so a reached milestone always shows green,
            // whatever IsOverdue reports.
            if (IsReached) return "GreenBrush";
            // Not reached and overdue gives red; not reached and not overdue gives the gray
            // pending dot.
            return IsOverdue ? "RedBrush" : "GrayBrush";
        }
    }

    /// <summary>
    /// Gets a value indicating whether the "mark reached" action applies.
    /// </summary>
    public bool CanReach => !IsReached;

    /// <summary>
    /// Gets or sets the linked-instalment count (0 when none).
    /// </summary>
    [Reactive] public int InstalmentCount { get; set; }

    /// <summary>
    /// Gets a value indicating whether this milestone gates one or more
    /// instalments. Drives the inline instalment block.
    /// </summary>
    public bool HasInstalments => InstalmentCount > 0;

    /// <summary>
    /// Gets the InstalmentCount inflected count sentence.
    /// </summary>
    public string InstalmentText =>
        Plural.Sentence(InstalmentCount, "MilestoneInstalmentsOne", "MilestoneInstalmentsMany");

    /// <summary>
    /// Gets or sets a value indicating whether this row's inline "mark
    /// reached" editor is open.
    /// </summary>
    [Reactive] public bool IsReaching { get; set; }

    /// <summary>
    /// Gets or sets the date typed into this row's inline "mark reached"
    /// editor (defaults to today). A per-row notifying property so
    /// the two-way DatePicker binding round-trips per row.
    /// </summary>
    [Reactive] public DateTime? ReachedInput { get; set; }
}
