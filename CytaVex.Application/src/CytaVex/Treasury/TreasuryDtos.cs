using CytaVex.Domain;

namespace CytaVex.Treasury;

/// <summary>
/// Bank account of the organisation, each one linked to its own charts-of-accounts sub-account (one
/// <c>521</c> per account). <see cref="LowBalanceThreshold"/> is the optional treasury alert level.
/// <see cref="AccountingCode"/> and <see cref="Label"/> are read-only (projected from the linked account)
/// and drive the balance rows and the configuration grid.
/// </summary>
public sealed class BankAccountDto : IHasConcurrencyToken
{
    /// <summary>
    /// Optimistic-concurrency token: the client loads it and echoes it on save.
    /// </summary>
    public byte[]? RowVersion { get; set; }
    /// <summary>Empty for a new account.</summary>
    public Guid Id { get; set; }

    /// <summary>The bank's name (e.g. "Société générale"). Required.</summary>
    public string BankName { get; set; } = null!;

    public string? Agency { get; set; }

    /// <summary>The account's RIB (bank identification). Optional.</summary>
    public string? Rib { get; set; }

    /// <summary>The linked accounting account (a <c>521</c>). Required.</summary>
    public Guid AccountingAccountId { get; set; }

    /// <summary>Read-only: the linked account's code (empty when the account link is missing).</summary>
    public string AccountingCode { get; set; } = string.Empty;

    /// <summary>Read-only: the linked account's label (empty when the account link is missing).</summary>
    public string Label { get; set; } = string.Empty;

    /// <summary>Optional minimum threshold; <c>null</c> = no alert.</summary>
    public decimal? LowBalanceThreshold { get; set; }

    public bool IsActive { get; set; }
    /// <summary>
    /// The flag name suggests this account is proposed first for cheques; the shown code does not
    /// enforce one default per organisation.
    /// </summary>
    public bool IsDefaultForCheques { get; set; }
    public bool IsDefaultForTransfers { get; set; }
}

/// <summary>
/// An internal transfer between two of the organisation's bank accounts — a move, not an expense.
/// <see cref="FromLabel"/> and <see cref="ToLabel"/> are read-only
/// (projected from the two accounts) and drive the activity grid.
/// </summary>
public sealed class InternalTransferDto
{
    public Guid Id { get; set; }

    /// <summary>The sequential internal number for display (e.g. <c>VMT-0007</c>), read-only
    /// (assigned server-side at creation).</summary>
    public string Number { get; set; } = string.Empty;
    public DateTime Date { get; set; }
    public Guid FromBankAccountId { get; set; }
    public Guid ToBankAccountId { get; set; }

    /// <summary>Read-only: the source account's label.</summary>
    public string FromLabel { get; set; } = string.Empty;

    /// <summary>Read-only: the destination account's label.</summary>
    public string ToLabel { get; set; } = string.Empty;
    /// <summary>
    /// The amount moves from the source account to the destination account, so the organisation's
    /// total treasury stays the same.
    /// </summary>
    public decimal Amount { get; set; }
    public string? Note { get; set; }
    /// <summary>
    /// A cancelled transfer keeps its row and number rather than being removed.
    /// </summary>
    public bool IsCancelled { get; set; }
}

/// <summary>
/// Input for creating an internal transfer: a source and a destination bank account (distinct), a
/// positive amount and a date.
/// </summary>
public sealed class CreateTransferDto
{
    public Guid FromBankAccountId { get; set; }
    /// <summary>
    /// This must differ from FromBankAccountId, because a transfer from an account to itself is
    /// rejected.
    /// </summary>
    public Guid ToBankAccountId { get; set; }
    /// <summary>
    /// This must be above zero; a transfer of zero or less is not a valid move.
    /// </summary>
    public decimal Amount { get; set; }
    /// <summary>
    /// This defaults to the local date when the instance is created, with midnight as the time.
    /// </summary>
    public DateTime Date { get; set; } = DateTime.Today;
    public string? Note { get; set; }
}

/// <summary>
/// One bank account's treasury balance, as derived from the ledger: its accounting
/// account's debit total minus credit total (never stored). <see cref="BankAccountId"/> is <c>null</c>
/// for the cash account; <see cref="IsBelowThreshold"/> is <c>true</c> when <c>LowBalanceThreshold</c>
/// is set and the balance is lower.
/// </summary>
public sealed class TreasuryBalanceDto
{
    /// <summary>
    /// Null marks the cash row, so any lookup by bank account must skip it or handle null.
    /// </summary>
    public Guid? BankAccountId { get; set; }
    public string Label { get; set; } = string.Empty;
    public decimal Balance { get; set; }
    /// <summary>
    /// Rows default to active; inactive rows stay listed but count toward no total.
    /// </summary>
    public bool IsActive { get; set; } = true;
    /// <summary>
    /// This stays false when no threshold is set, so a null threshold never raises an alert.
    /// </summary>
    public bool IsBelowThreshold { get; set; }
}

/// <summary>
/// The organisation's whole treasury: one row per bank account plus the cash account (<c>530</c>), and
/// their active total.
/// </summary>
public sealed class TreasuryBalancesDto
{
    /// <summary>
    /// This holds the bank rows together with the cash row, which has a null BankAccountId.
    /// </summary>
    public List<TreasuryBalanceDto> Accounts { get; set; } = new();

    /// <summary>The cash account's balance (<c>530</c>).</summary>
    public decimal CashBalance { get; set; }

    /// <summary>The sum of the active accounts' balances (cash included).</summary>
    public decimal Total { get; set; }
}
