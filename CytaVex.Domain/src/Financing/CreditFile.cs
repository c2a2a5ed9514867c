using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Financing;

/// <summary>&quot;Demonstration de crédit&quot;: one buyer &#215; one apartment &#215;
/// one bank, tracked deposit → approval → disbursement.</summary>
[Table("CreditFiles", Schema = "financing")]
public class CreditFile : CompanyEntityBase<Guid>
{
    /// <summary>
    /// Only RequestedAmount is required; ApprovedAmount stays null until the bank decides.
    /// </summary>
    public Guid ApartmentId { get; set; }
    public Guid ClientId { get; set; }
    public Guid BankId { get; set; }
    [MaxLength(32)] public string Number { get; set; } = string.Empty;

    // Optional branch / named advisor / advisor phone.
    [MaxLength(100)] public string? Agency { get; set; }
    [MaxLength(100)] public string? AdvisorName { get; set; }
    [MaxLength(30)]  public string? AdvisorPhone { get; set; }

    public decimal RequestedAmount { get; set; }
    public decimal PersonalContribution { get; set; }
    public decimal? ApprovedAmount { get; set; }
    public CreditFileStatus Status { get; set; }
    public DateTime? DepositedAt { get; set; }
    public DateTime? DecidedAt { get; set; }
    public DateTime? DisbursedAt { get; set; }
    public DateTime? ApprovalValidUntil { get; set; }
    [MaxLength(500)] public string? RejectionReason { get; set; }
    /// <summary>
    /// Links to an earlier file for the same purchase, when this one replaces it.
    /// </summary>
    public Guid? PreviousFileId { get; set; }
    [MaxLength(1000)] public string? Notes { get; set; }

    public List<CreditFileDocument> Documents { get; set; } = [];

    /// <summary>
    /// Building, Deposited and Approved are open; any other status is closed.
    /// </summary>
    public bool IsOpen => Status is CreditFileStatus.Building or CreditFileStatus.Deposited or CreditFileStatus.Approved;

    /// <summary>Building &gt; 30 d since creation — a constitution the buyer
    /// started and never finished.</summary>
    public bool IsConstitutionStaleOn(DateTime today) =>
        Status == CreditFileStatus.Building && (today - CreationTime.Date).TotalDays > 30;

    /// <summary>Deposited &gt; 60 d — time for an advisor follow-up.</summary>
    public bool NeedsAdvisorFollowUpOn(DateTime today) =>
        Status == CreditFileStatus.Deposited && DepositedAt is { } d && (today - d.Date).TotalDays > 60;

    /// <summary>Approved and within <paramref name="withinDays"/> of
    /// <see cref="ApprovalValidUntil"/>.</summary>
    public bool IsApprovalRunningOutOn(DateTime today, int withinDays = 15) =>
        Status == CreditFileStatus.Approved && ApprovalValidUntil is { } v
        && (v.Date - today.Date).TotalDays <= withinDays;

    /// <summary>Days left of the approval validity window, negative once
    /// elapsed; null when no validity date was recorded.</summary>
    public int? ApprovalDaysLeftOn(DateTime today) =>
        ApprovalValidUntil is { } v ? (int)(v.Date - today.Date).TotalDays : null;
}
