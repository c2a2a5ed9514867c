namespace CytaVex.Validations;

/// <summary>
/// A validation request of a record, with the names of the requester and the decider.
/// </summary>
public class ValidationRequestDto
{
    public Guid Id { get; set; }
    public ValidationActType ActType { get; set; }
    public string Summary { get; set; }
    public decimal Value { get; set; }
    public decimal ThresholdAtSubmission { get; set; }
    public ValidationStatus Status { get; set; }
    public long RequesterUserId { get; set; }
    public string RequesterName { get; set; }
    public DateTime SubmittedAt { get; set; }
    public long? DecidedByUserId { get; set; }
    public string DecidedByName { get; set; }
    public DateTime? DecidedAt { get; set; }
    public string DecisionReason { get; set; }
}
