namespace CytaVex.Validations;

/// <summary>
/// Published once a request is approved or rejected, so the module owning the act applies it.
/// </summary>
public class ValidationDecidedEvent
{
    public ValidationRequest Request { get; set; }

    public bool Approved => Request?.Status == ValidationStatus.Approved;
}
