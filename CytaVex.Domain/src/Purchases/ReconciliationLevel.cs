namespace CytaVex.Purchases;

/// <summary>
/// Ordered by rising severity; default(ReconciliationLevel) is Covered, the zero value.
/// </summary>
public enum ReconciliationLevel
{
    Covered = 0,
    Warn = 1,
    Danger = 2,

    // Names the reconciliation code gives the same levels.
    Match = Covered,
    MinorVariance = Warn,
    MajorVariance = Danger,
    ApprovalRequired = Danger,
}
