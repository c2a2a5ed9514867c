/*
 * Plain data shapes for leases and their rent instalments: an instalment seen from collection, an
 * instalment listed within a lease, the lease as read for the UI, and the lease creation form.
 * None of them holds logic, so every value, including totals and flags, is whatever the code
 * filling them sets. Fields that look related, such as dates and durations or amounts and
 * remainders, are stored side by side and not kept consistent here.
 */
using CytaVex.Domain;
using CytaVex.Enums;

namespace CytaVex.Rentals;

/// <summary>Échéance locative — l'unité de l'encaissement.</summary>
public sealed class MonthRentDto
{
    public Guid Id { get; set; }
    public Guid LeaseId { get; set; }
    public Guid TenantId { get; set; }
    public Guid? ListingId { get; set; }

    public string LeaseNumber { get; set; } = string.Empty;
    public string TenantName { get; set; } = string.Empty;
    public string PropertyLabel { get; set; } = string.Empty;

    /// <summary>
    /// Period and DueDate are separate values; nothing here derives one from the other.
    /// </summary>
    public DateTime Period { get; set; }
    public DateTime DueDate { get; set; }

    /// <summary>
    /// Amount, PaidAmount and Remaining are each set on their own. This class does not compute
    /// Remaining as Amount minus PaidAmount.
    /// </summary>
    public decimal Amount { get; set; }
    public decimal PaidAmount { get; set; }

    /// <summary>Le restant dû.</summary>
    public decimal Remaining { get; set; }

    public RentStatus Status { get; set; }
    public bool IsProrated { get; set; }
    /// <summary>
    /// IsOverdue is stored, not worked out from DueDate and the current day.
    /// </summary>
    public bool IsOverdue { get; set; }
}

/// <summary>Rendu d'un encaissement.</summary>
public sealed class LeaseRentDto
{
    public Guid Id { get; set; }

    public DateTime Period { get; set; }
    public DateTime DueDate { get; set; }

    public decimal Amount { get; set; }
    public decimal PaidAmount { get; set; }
    public decimal Remaining { get; set; }

    public RentStatus Status { get; set; }
    public bool IsProrated { get; set; }
    public bool IsOverdue { get; set; }

    public DateTime? PaidAt { get; set; }
    /// <summary>
    /// Both payment fields are nullable and stay null until something sets them.
    /// </summary>
    public Guid? CashierId { get; set; }

    /// <summary>Combien de mois cette seule ligne règle.</summary>
    public int MonthsCovered { get; set; } = 1;
}

/// <summary>Rendu d'un bail pour l'UI.</summary>
public sealed class LeaseDto : IHasConcurrencyToken
{
    /// <summary>
    /// Carries the row version for IHasConcurrencyToken. It is left null on a new instance.
    /// </summary>
    public byte[] RowVersion { get; set; }

    public Guid Id { get; set; }
    public string Number { get; set; } = string.Empty;

    public Guid TenantId { get; set; }
    public string TenantName { get; set; } = string.Empty;

    public Guid? ListingId { get; set; }
    public string PropertyKind { get; set; }
    public Guid? PropertyId { get; set; }
    public string PropertyLabel { get; set; } = string.Empty;

    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    /// <summary>
    /// StartDate, EndDate and DurationMonths are all stored. Nothing in this class keeps them in
    /// agreement.
    /// </summary>
    public int DurationMonths { get; set; }

    public decimal MonthlyRent { get; set; }
    public decimal MonthlyCharges { get; set; }
    public int DueDayOfMonth { get; set; }
    public decimal DepositAmount { get; set; }
    /// <summary>
    /// Null allows a lease with no annual indexation, as distinct from a rate of 0.
    /// </summary>
    public decimal? AnnualIndexationPercent { get; set; }

    public RentPeriodicity Periodicity { get; set; }
    public bool ExitMonthInFull { get; set; }

    public LeaseStatus Status { get; set; }

    public DateTime? NoticeReceivedAt { get; set; }
    public DateTime? NoticeEffectiveAt { get; set; }
    public DateTime? TerminatedAt { get; set; }
    public string TerminationReason { get; set; }

    public Guid? RenewedFromLeaseId { get; set; }

    /// <summary>
    /// DepositOutcome goes with DepositNote and DepositSettledAt, which stays null until the
    /// deposit is settled.
    /// </summary>
    public DepositOutcome DepositOutcome { get; set; }
    public string DepositNote { get; set; }
    public DateTime? DepositSettledAt { get; set; }

    // Cumuls, pour la carte.

    /// <summary>Tout ce qui reste dû sur ce bail.</summary>
    public decimal OverdueTotal { get; set; }
    /// <summary>
    /// RentCount is a filled-in total, not a count of any collection held by this DTO.
    /// </summary>
    public int RentCount { get; set; }
}

/// <summary>Formulaire de création d'un bail.</summary>
public sealed class SaveLeaseDto : IHasConcurrencyToken
{
    /// <summary>
    /// Null on a fresh form, like LeaseDto.RowVersion.
    /// </summary>
    public byte[] RowVersion { get; set; }

    /// <summary>
    /// Nullable here, whereas LeaseDto.Id is always a Guid.
    /// </summary>
    public Guid? Id { get; set; }

    public Guid TenantId { get; set; }

    /// <summary>Le bien — ou le local.</summary>
    public string PropertyKind { get; set; }
    /// <summary>
    /// PropertyId and ListingId are both optional, and this class does not require either one.
    /// </summary>
    public Guid? PropertyId { get; set; }
    public Guid? ListingId { get; set; }
    public string PropertyLabel { get; set; } = string.Empty;

    public DateTime StartDate { get; set; }

    /// <summary>La durée du bail en mois.</summary>
    public int DurationMonths { get; set; }

    public decimal MonthlyRent { get; set; }
    public decimal MonthlyCharges { get; set; }
    /// <summary>
    /// Defaults to day 1 of the month when the form leaves it unset.
    /// </summary>
    public int DueDayOfMonth { get; set; } = 1;

    /// <summary>Le dépôt s'énonce en mois de loyer.</summary>
    public decimal DepositMonths { get; set; }

    public decimal? AnnualIndexationPercent { get; set; }

    public RentPeriodicity Periodicity { get; set; }

    /// <summary>Le mois de sortie facturé en entier.</summary>
    public bool ExitMonthInFull { get; set; }
}
