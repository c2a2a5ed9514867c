/*
 * Carries one credit file for display, placing the apartment, client and bank names beside their
 * ids and adding status, dates, documents, flags and counts. It holds no logic, so whoever builds
 * it must set every value, derived ones included.
 */
using CytaVex.Domain;

namespace CytaVex.Financing;

public sealed class CreditFileDto : IHasConcurrencyToken
{
    /// <summary>
    /// Nullable, so an instance can exist without a concurrency token.
    /// </summary>
    public byte[]? RowVersion { get; set; }
    public Guid Id { get; set; }
    public string Number { get; set; } = string.Empty;
    public Guid ApartmentId { get; set; }
    public string ApartmentName { get; set; } = string.Empty;
    public Guid ClientId { get; set; }
    public string ClientName { get; set; } = string.Empty;
    public Guid BankId { get; set; }
    public string BankName { get; set; } = string.Empty;

    public string? Agency { get; set; }
    public string? AdvisorName { get; set; }
    public string? AdvisorPhone { get; set; }

    public decimal RequestedAmount { get; set; }
    public decimal PersonalContribution { get; set; }
    /// <summary>
    /// Nullable, whereas the requested amount and contribution fall back to zero when unset.
    /// </summary>
    public decimal? ApprovedAmount { get; set; }

    public CreditFileStatus Status { get; set; }

    public DateTime? DepositedAt { get; set; }
    public DateTime? DecidedAt { get; set; }
    public DateTime? ApprovalValidUntil { get; set; }
    /// <summary>
    /// Kept separately from ApprovalValidUntil, and nothing here keeps the two in step.
    /// </summary>
    public int? ApprovalDaysLeft { get; set; }
    public bool IsApprovalRunningOut { get; set; }
    public DateTime? DisbursedAt { get; set; }
    public string? RejectionReason { get; set; }
    public Guid? PreviousFileId { get; set; }
    public string? Notes { get; set; }

    /// <summary>
    /// Starts as an empty list, so reading it needs no null check unless it is set to null.
    /// </summary>
    public List<CreditFileDocumentDto> Documents { get; set; } = [];

    public DateTime CreationTime { get; set; }
    public bool IsOpen { get; set; }
    public bool IsConstitutionStale { get; set; }
    public bool NeedsAdvisorFollowUp { get; set; }
    public bool IsReadyToDeposit { get; set; }
    public int PendingDocumentCount { get; set; }
}
