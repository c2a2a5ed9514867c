namespace CytaVex.Purchases;

public enum WorkSituationStatus
{
    /// <summary>
    /// Zero value, so a new work situation defaults to Draft.
    /// </summary>
    Draft = 0,
    PendingApproval = 1,
    Validated = 2,

    // Name the situations screen gives a validation waiting for approval.
    Suspended = PendingApproval,
    Pending = PendingApproval,
}
