namespace CytaVex.Validations;

/// <summary>
/// Whether an act ran at once, or the id of the request now waiting for approval.
/// </summary>
public class ValidationOutcome
{
    public bool Executed { get; set; }
    public Guid? RequestId { get; set; }
}
