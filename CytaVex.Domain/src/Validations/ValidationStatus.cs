namespace CytaVex.Validations;

/// <summary>
/// Audit state of a validation request. The workflow is linear:
/// Pending → Approved or Rejected, final.
/// </summary>
public enum ValidationStatus
{
    /// <summary>
    /// Pending is 0, the default of a new request.
    /// </summary>
    Pending = 0,
    Approved = 1,
    Rejected = 2,
}
