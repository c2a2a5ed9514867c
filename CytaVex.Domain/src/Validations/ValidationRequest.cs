using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Validations;

/// <summary>
/// An act waiting for (or having received) an approver's decision.
/// </summary>
[Table("ValidationRequests", Schema = "app")]
public class ValidationRequest : CompanyEntityBase<Guid>
{
    public ValidationActType ActType { get; set; }
    /// <summary>
    /// The record the act applies to, when there is one.
    /// </summary>
    public Guid? EntityId { get; set; }
    public string Summary { get; set; }
    /// <summary>
    /// An amount, a number of days or a percentage, after the act type.
    /// </summary>
    public decimal Value { get; set; }
    /// <summary>
    /// The rule's threshold when the request was filed.
    /// </summary>
    public decimal ThresholdAtSubmission { get; set; }
    public long ApproverRoleId { get; set; }
    public long RequesterUserId { get; set; }
    public ValidationStatus Status { get; set; } = ValidationStatus.Pending;
    public long? DecidedByUserId { get; set; }
    public DateTime? DecidedAt { get; set; }
    public string DecisionReason { get; set; }
}
