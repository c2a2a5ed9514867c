using System;
using System.Collections.Generic;
using CytaVex.Accounting;
using CytaVex.Domain;

namespace CytaVex.Treasury;

/// <summary>Sort path for <c>PagedResultDto</c> — the read side offers no sorting of its own.</summary>
public static class TreasurySorting
{
    /// <summary>
    /// These are property names taken by nameof, so renaming a DTO property renames the sort path
    /// with it.
    /// </summary>
    public const string Label = nameof(BankAccountDto.Label);
    public const string Number = nameof(InternalTransferDto.Number);
    public const string Date = nameof(InternalTransferDto.Date);
}

/// <summary>A treasury account, as the écran de gestion lists it.</summary>
public record BankAccountDto : IConcurrencyStamped, IEntityDto<Guid>
{
    public Guid Id { get; set; }
    /// <summary>
    /// Carries the stamp back for the next save, so a stale edit can be detected against it.
    /// </summary>
    public byte[]? RowVersion { get; set; }
    public string Label { get; set; } = null!;
    public string? BankName { get; set; }
    public string? Agency { get; set; }
    public string? Rib { get; set; }
    public Guid AccountingAccountId { get; set; }
    /// <summary>
    /// Empty when the linked chart account cannot be found, since the mapping falls back to an
    /// empty string.
    /// </summary>
    public string AccountingCode { get; set; } = null!;
    /// <summary>
    /// Null means no alert; the balance is flagged only when strictly below this value.
    /// </summary>
    public decimal? LowBalanceThreshold { get; set; }
    public bool IsActive { get; set; }
    /// <summary>
    /// At most one account holds each default at a time, because saving one default clears it on
    /// every other account.
    /// </summary>
    public bool IsDefaultForCheques { get; set; }
    public bool IsDefaultForTransfers { get; set; }
}

/// <summary>
/// Creates or edits a treasury account (through <c>ITreasuryService.SaveAsync</c>).
/// </summary>
public class SaveBankAccountDto : CreationAuditedEntityDto<Guid>, IConcurrencyStamped
{
    public string Label { get; set; } = null!;
    public string? BankName { get; set; }
    public string? Agency { get; set; }
    public string? Rib { get; set; }

    /// <summary>
    /// Null switches the low balance alert off.
    /// </summary>
    public decimal? LowBalanceThreshold { get; set; }

    public bool IsDefaultForCheques { get; set; }

    public bool IsDefaultForTransfers { get; set; }

    /// <summary>
    /// Starting balance — only on an account CREATED by this call. It is recorded as a
    /// bank deposit dated <see cref="InitialBalanceDate"/>: the treasury is rebuilt from
    /// its ledger, and creating an account must not credit it from nowhere. Ignored on an
    /// edit.
    /// </summary>
    public decimal? InitialBalance { get; set; }

    /// <summary>The date of the starting balance. Defaults to the creation day.</summary>
    public DateTime? InitialBalanceDate { get; set; }
}

/// <summary>A movement between two treasury accounts.</summary>
public record InternalTransferDto : IEntityDto<Guid>
{
    public Guid Id { get; set; }
    public string Number { get; set; } = null!;
    public DateTime Date { get; set; }
    public Guid FromBankAccountId { get; set; }
    public string FromLabel { get; set; } = null!;
    public Guid ToBankAccountId { get; set; }
    public string ToLabel { get; set; } = null!;
    public decimal Amount { get; set; }
    public string? Note { get; set; }
    public bool IsCancelled { get; set; }
}

/// <summary>Creates an internal transfer (<c>ITreasuryService.TransferAsync</c>).</summary>
public class CreateTransferDto
{
    public Guid FromBankAccountId { get; set; }
    public Guid ToBankAccountId { get; set; }
    public decimal Amount { get; set; }
    public DateTime Date { get; set; }
    public string? Note { get; set; }
}

/// <summary>
/// A treasury account with its CURRENT balance — what the top bar shows. Negative is an
/// overdraft, and a red figure.
/// </summary>
public record TreasuryBalanceDto
{
    /// <summary>
    /// Nullable, yet every row built by GetBalancesAsync fills it; the drawer is reported apart in
    /// CashBalance.
    /// </summary>
    public Guid? BankAccountId { get; set; }
    public string Label { get; set; } = null!;
    public decimal Balance { get; set; }
    /// <summary>
    /// True only when a threshold is set and the balance is strictly below it; equal to the
    /// threshold is not flagged.
    /// </summary>
    public bool IsBelowThreshold { get; set; }

    public bool IsActive { get; set; }

    /// <summary>
    /// Zero is not an overdraft; only a strictly negative balance is.
    /// </summary>
    public bool IsOverdrawn => Balance < 0m;
}

/// <summary>The treasury as a whole: one row per account, then the cash desk's drawer.</summary>
public record TreasuryBalancesDto
{
    public IReadOnlyList<TreasuryBalanceDto> Accounts { get; set; } = null!;
    /// <summary>
    /// Zero when the chart has no 53 account.
    /// </summary>
    public decimal CashBalance { get; set; }
    /// <summary>
    /// Sum of every account row, hidden ones included, plus the drawer.
    /// </summary>
    public decimal Total { get; set; }
}
