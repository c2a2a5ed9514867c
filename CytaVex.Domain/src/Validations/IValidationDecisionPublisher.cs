namespace CytaVex.Validations;

/// <summary>
/// Publishes a decided validation.
/// </summary>
public interface IValidationDecisionPublisher
{
    /// <summary>
    /// Fires after a request reaches Approved or Rejected, never while still Pending.
    /// </summary>
    void Publish(ValidationDecidedEvent evt);
}
