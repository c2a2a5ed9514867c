/*
 * Carries one construction phase for display: its name, optional carrier reference, order,
 * progress, open task count, planned dates, weight, correction reason, frozen-order flag, lateness
 * and milestone counts.
 */
#region Usings

using CytaVex.Carriers;
#endregion

namespace CytaVex.Chantier;

public sealed class ConstructionPhaseDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public CarrierRef? Carrier { get; set; }
    public int Order { get; set; }
    public decimal ProgressPercent { get; set; }
    public int OpenTaskCount { get; set; }
    public DateTime? PlannedStart { get; set; }
    public DateTime? PlannedEnd { get; set; }
    public decimal Weight { get; set; }
    public string? ProgressCorrectionReason { get; set; }
    public bool IsOrderFrozen { get; set; }
    public int DaysLate { get; set; }
    /// <summary>
    /// Computed rather than stored: DaysLate of 3 gives true, while 0 or any negative value gives
    /// false.
    /// </summary>
    public bool IsLate => DaysLate > 0;
    public int MilestoneCount { get; set; }
    public int ReachedMilestoneCount { get; set; }
}
