/*
 * Manages treasury bank accounts, internal transfers between them, and their current balances, all
 * derived from journal lines rather than stored totals. Each bank account is tied to a
 * chart-of-accounts box under 512: the first one reuses the chart's own 512, and later ones get a
 * fresh code such as 5121, created with the account and removed with it. Listing or saving
 * accounts first runs EnsureMainAccountAsync, which creates the main account for a company that
 * has none and then assigns bank-bearing cash desk rows and reconciliation matches that have no
 * account to it. Transfers post a two-line journal entry, and cancelling one reverses that entry.
 * Balances sum debit minus credit per box, plus the 53 cash box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CytaVex.Accounting;
using CytaVex.Cashiers;
using CytaVex.Cashiers.Dtos;
using CytaVex.Domain;
using CytaVex.Infrastructure;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Treasury;

/// <summary>
/// Banks: a treasury account is a bank (512) box, the cash desk hangs its cheques on one,
/// and <c>GetBalancesAsync</c> reads their current balances, with the cash desk's (53) —
/// off the general ledger, nothing stored alongside it.
/// </summary>
public class TreasuryService : AppServiceBase, ITreasuryService
{
    /// <summary>
    /// Prefixed to the transfer Id to form the journal entry's Reference, so the entry can be
    /// traced back to its transfer.
    /// </summary>
    private const string TransferPrefix = "VIR:";

    /// <summary>The 512 root — the main account's box, and the prefix of every other account's.</summary>
    private const string MainBankCode = "512";

    /// <summary>The 53 root — the cash desk itself.</summary>
    private const string CashCode = "53";

    /// <summary>The account <c>EnsureMainAccountAsync</c> creates when nothing else is declared.</summary>
    private const string MainAccountLabel = "Compte principal";

    private readonly IRepository<BankAccount, Guid> _accounts;
    private readonly IRepository<InternalTransfer, Guid> _transfers;
    private readonly IRepository<Cashier, Guid> _cashiers;
    private readonly IRepository<ReconciledMatch, Guid> _matches;
    /// <summary>
    /// The chart is read through this repository, while creating, seeding and deleting chart
    /// accounts go through _chartService.
    /// </summary>
    private readonly IRepository<Account, Guid> _chart;
    private readonly IRepository<JournalEntry, Guid> _entries;
    private readonly IAccountAppService _chartService;
    private readonly IJournalAppService _journal;
    private readonly ICashierAppService _cashierService;
    private readonly INumberSequenceService _numbers;
    private readonly IUnitOfWork _unitOfWork;

    public TreasuryService(
        IRepository<BankAccount, Guid> accounts,
        IRepository<InternalTransfer, Guid> transfers,
        IRepository<Cashier, Guid> cashiers,
        IRepository<ReconciledMatch, Guid> matches,
        IRepository<Account, Guid> chart,
        IRepository<JournalEntry, Guid> entries,
        IAccountAppService chartService,
        IJournalAppService journal,
        ICashierAppService cashierService,
        INumberSequenceService numbers,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _accounts = accounts;
        _transfers = transfers;
        _cashiers = cashiers;
        _matches = matches;
        _chart = chart;
        _entries = entries;
        _chartService = chartService;
        _journal = journal;
        _cashierService = cashierService;
        _numbers = numbers;
        _unitOfWork = unitOfWork;
    }

    /// <inheritdoc />
    public async Task<List<BankAccountDto>> GetAccountsAsync(bool includeInactive = false)
    {
        // Runs before the query, so a company with no bank account yet gets its main one, and
        // orphan rows get adopted, before the list is read.
        await EnsureMainAccountAsync();
        var accounts = await _accounts.GetAll()
            .AsNoTracking()
            .Where(account => includeInactive || account.IsActive)
            .OrderBy(account => account.Label)
            .ToListAsync();
        // Fetches all the accounts' codes in one query; an account whose box is missing from the
        // chart maps to an empty code in Map.
        var codes = await CodesAsync(accounts.Select(a => a.AccountingAccountId));
        return accounts.Select(a => Map(a, codes)).ToList();
    }

    /// <inheritdoc />
    public async Task<BankAccountDto> SaveAsync(SaveBankAccountDto input)
    {
        // Checked before anything is created, so a blank label never leaves a new 512 box behind
        // without an account.
        if (string.IsNullOrWhiteSpace(input.Label))
        {
            throw new AppException("BankAccountNeedsLabel");
        }

        await EnsureMainAccountAsync();

        // An empty Id means create; any other Id must match an existing row, or the call fails
        // before the chart is touched.
        var account = input.Id == Guid.Empty
            ? null
            : await _accounts.FirstOrDefaultAsync(a => a.Id == input.Id)
                ?? throw new AppException("BankAccountNotFound");
        ConcurrencyArming.ArmFor(_accounts, account, input);
        // The chart box is created first so that its Id can be stored on the new account; the
        // account is then inserted and filled in by the same edit steps an update uses.
        if (account == null)
        {
            // a new account OWNS its 512 box — created here and removed with the account
            var accounting = await _chartService.CreateAccountAsync(new Account
            {
                Code = await NextBankCodeAsync(),
                Name = "Banque — " + input.Label.Trim(),
                Type = AccountType.Asset
            });
            account = new BankAccount
            {
                Id = Guid.NewGuid(),
                CompanyId = CurrentCompany.CompanyId ?? Guid.Empty,
                AccountingAccountId = accounting.Id
            };
            await _accounts.InsertAsync(account);
        }

        // These edit steps are shared by create and update; optional text fields that hold only
        // whitespace are stored as null.
        account.Label = input.Label.Trim();
        account.BankName = Trimmed(input.BankName);
        account.Agency = Trimmed(input.Agency);
        account.Rib = Trimmed(input.Rib);
        account.LowBalanceThreshold = input.LowBalanceThreshold;

        // "reset so only one default for this operation", the desktop's rule
        if (input.IsDefaultForCheques)
        {
            // Clears the flag on every other account in the same unit of work, so the single
            // SaveChangesAsync below commits both the reset and this account's new flag;
            // ClearDefaultsAsync saves nothing itself.
            await ClearDefaultsAsync(account.Id, cheques: true);
        }

        if (input.IsDefaultForTransfers)
        {
            await ClearDefaultsAsync(account.Id, cheques: false);
        }

        account.IsDefaultForCheques = input.IsDefaultForCheques;
        account.IsDefaultForTransfers = input.IsDefaultForTransfers;

        // Saved before the starting balance is posted, so the account row exists when the cash
        // desk entry refers to it.
        await _unitOfWork.SaveChangesAsync();

        // the starting balance — a bank deposit dated the chosen day: an account CARRIES
        // its money off its ledger, so the balance goes through the cash desk's entry
        if (input is { InitialBalance: > 0, Id: var id } && id == Guid.Empty)
        {
            // Runs only on a create with a positive amount; a zero, negative or null balance posts
            // nothing. The deposit is dated on the given day with its time dropped, or on today,
            // and goes through the cash desk service rather than straight to the journal.
            await _cashierService.CreateAsync(new CreateCashierDto
            {
                CashierType = CashierType.Bank,
                TransactionType = TransactionType.BankingTransactions,
                Date = (input.InitialBalanceDate ?? DateTime.Today).Date,
                Amount = input.InitialBalance,
                BankAccountId = account.Id,
                Comment = "Solde initial — " + account.Label
            });
        }

        // Reads only this account's code to build the returned DTO.
        var codes = await CodesAsync([account.AccountingAccountId]);
        return Map(account, codes);
    }

    /// <inheritdoc />
    public async Task DeactivateAsync(Guid id)
    {
        var account = await LoadAsync(id);
        // the last ACTIVE account cannot be hidden — the desktop's rule
        var activeCount = await _accounts.GetAll().CountAsync(a => a.IsActive);
        // The count includes this account: with two active accounts the count is 2 and one may go;
        // with one left the count is 1 and the call is refused. An account that is already
        // inactive passes and is simply cleared again.
        if (account.IsActive && activeCount <= 1)
        {
            throw new AppException("BankAccountLastActive");
        }

        // A hidden account also loses both default flags, so neither default can point at an
        // account hidden from the lists.
        account.IsActive = false;
        account.IsDefaultForCheques = false;
        account.IsDefaultForTransfers = false;
        await _unitOfWork.SaveChangesAsync();
    }

    /// <inheritdoc />
    public async Task ReactivateAsync(Guid id)
    {
        var account = await LoadAsync(id);
        account.IsActive = true;
        await _unitOfWork.SaveChangesAsync();
    }

    /// <inheritdoc />
    public async Task DeleteAsync(Guid id)
    {
        var account = await LoadAsync(id);
        // Any cash desk row, any journal line on its box, or any transfer on either side blocks
        // deletion.
        var hasCashiers = await _cashiers.GetAll().AsNoTracking().AnyAsync(c => c.BankAccountId == id);
        var hasLines = await _entries.GetAll().AsNoTracking().SelectMany(e => e.Lines).AnyAsync(l => l.AccountId == account.AccountingAccountId);
        var hasTransfers = await _transfers.GetAll().AsNoTracking().AnyAsync(t => t.FromBankAccountId == id || t.ToBankAccountId == id);
        if (hasCashiers || hasLines || hasTransfers)
        {
            throw new AppException("BankAccountHasMovements");
        }

        // The chart box is loaded up front and is deleted only after the bank account row has been
        // removed and saved.
        var accounting = await _chart.GetAll().AsNoTracking().FirstOrDefaultAsync(a => a.Id == account.AccountingAccountId);
        await _accounts.DeleteAsync(account);
        await _unitOfWork.SaveChangesAsync();
        // The chart's own 512 box is kept when its bank account is deleted; only an added code
        // such as 5123 is removed.
        if (accounting is { Code: not MainBankCode })
        {
            // an added account's own box goes with it; the main one stays — every new
            // account's code branches under it
            await _chartService.DeleteAccountAsync(accounting.Id);
        }
    }

    /// <inheritdoc />
    public async Task<InternalTransferDto> TransferAsync(CreateTransferDto input)
    {
        // A zero or negative amount, or a transfer onto the same account, is refused before any
        // account is loaded.
        if (input.Amount <= 0)
        {
            throw new AppException("TransferNeedsAmount");
        }

        if (input.FromBankAccountId == input.ToBankAccountId)
        {
            throw new AppException("TransferSameAccount");
        }

        var from = await LoadAsync(input.FromBankAccountId);
        var to = await LoadAsync(input.ToBankAccountId);
        // Both ends must be active: a hidden account can be neither the source nor the
        // destination.
        if (!from.IsActive || !to.IsActive)
        {
            throw new AppException("TransferAccountInactive");
        }

        // the journal entry — debit the destination, credit the source, balanced by
        // construction
        var transfer = new InternalTransfer
        {
            Id = Guid.NewGuid(),
            CompanyId = CurrentCompany.CompanyId ?? Guid.Empty,
            Number = await _numbers.NextAsync("VIR"),
            Date = input.Date.Date,
            FromBankAccountId = from.Id,
            ToBankAccountId = to.Id,
            Amount = input.Amount,
            Note = Trimmed(input.Note)
        };
        // For 250, the destination's box is debited 250 and the source's box credited 250, so in
        // GetBalancesAsync one balance rises and the other falls by the same figure. The
        // description appends the note only when one was given.
        var entry = await _journal.CreateEntryAsync(new JournalEntry
        {
            Date = transfer.Date,
            JournalCode = JournalCode.CashTraining,
            Reference = TransferPrefix + transfer.Id,
            Description = $"Virement {transfer.Number} — {from.Label} → {to.Label}" +
                          (transfer.Note == null ? string.Empty : " — " + transfer.Note),
            Lines =
            [
                new JournalLine { AccountId = to.AccountingAccountId, Debit = transfer.Amount },
                new JournalLine { AccountId = from.AccountingAccountId, Credit = transfer.Amount }
            ]
        });

        // The entry is created before the transfer row so that its Id can be stored on it; both
        // are then committed by one save.
        transfer.JournalEntryId = entry.Id;
        await _transfers.InsertAsync(transfer);
        await _unitOfWork.SaveChangesAsync();
        return await MapTransferAsync(transfer);
    }

    /// <inheritdoc />
    public async Task CancelTransferAsync(Guid id)
    {
        var transfer = await _transfers.FirstOrDefaultAsync(t => t.Id == id)
            ?? throw new AppException("TransferNotFound");
        // A second cancellation is refused, so the entry is never reversed twice.
        if (transfer.IsCancelled)
        {
            throw new AppException("TransferAlreadyCancelled");
        }

        // A transfer with no linked entry is only marked cancelled; nothing is reversed.
        if (transfer.JournalEntryId is { } entryId)
        {
            await _journal.ReverseEntryAsync(entryId);
        }

        transfer.IsCancelled = true;
        transfer.CancelledAt = DateTime.Now;
        await _unitOfWork.SaveChangesAsync();
    }

    /// <inheritdoc />
    public async Task<List<InternalTransferDto>> GetTransfersAsync()
    {
        // Newest first; transfers on the same day are ordered by number, descending.
        var transfers = await _transfers.GetAll()
            .AsNoTracking()
            .OrderByDescending(t => t.Date)
            .ThenByDescending(t => t.Number)
            .ToListAsync();
        var result = new List<InternalTransferDto>(transfers.Count);
        foreach (var transfer in transfers)
        {
            // Transfers are mapped one by one, and each mapping runs its own label lookup.
            result.Add(await MapTransferAsync(transfer));
        }

        return result;
    }

    // ---- balances ---------------------------------------------------------

    /// <inheritdoc />
    public async Task<TreasuryBalancesDto> GetBalancesAsync()
    {
        // every account — a HIDDEN one still carries cash the reconciliation has to face
        var accounts = await GetAccountsAsync(includeInactive: true);
        // Journal lines are summed for these boxes, plus the 53 cash box when the chart has one.
        var accountIds = accounts.Select(a => a.AccountingAccountId).ToList();
        var cashCode = await _chart.GetAll().AsNoTracking().Where(a => a.Code == CashCode)
            .Select(a => (Guid?)a.Id).FirstOrDefaultAsync();
        if (cashCode is { } cashId)
        {
            accountIds.Add(cashId);
        }

        // The balance per box is debits minus credits: a 1,000 deposit followed by a 300 transfer
        // out gives 700. Boxes with no lines are absent from the dictionary.
        var balances = await _entries.GetAll().AsNoTracking()
            .SelectMany(e => e.Lines)
            .Where(l => accountIds.Contains(l.AccountId))
            .GroupBy(l => l.AccountId)
            .Select(g => new
            {
                AccountId = g.Key,
                Balance = g.Sum(l => l.Debit - l.Credit)
            })
            .ToDictionaryAsync(g => g.AccountId, g => g.Balance);

        var rows = accounts.Select(a =>
        {
            // A box with no lines reads as 0. With a threshold of 500 and a balance of 700 the row
            // is not flagged, and a null threshold never flags.
            var balance = balances.GetValueOrDefault(a.AccountingAccountId);
            return new TreasuryBalanceDto
            {
                BankAccountId = a.Id,
                Label = a.Label,
                Balance = balance,
                IsActive = a.IsActive,
                IsBelowThreshold = a.LowBalanceThreshold is { } threshold && balance < threshold
            };
        }).ToList();
        // With no 53 box in the chart the drawer counts as 0, and Total is then the sum of the
        // account rows alone.
        var cash = cashCode is { } drawerId ? balances.GetValueOrDefault(drawerId) : 0m;
        return new TreasuryBalancesDto
        {
            Accounts = rows,
            CashBalance = cash,
            Total = rows.Sum(r => r.Balance) + cash
        };
    }

    // ---- helpers ----------------------------------------------------------

    /// <summary>
    /// Every treasury account points at a 512 box — this declares the main one, on the
    /// chart's own 512, the first time none exists, then lets it adopt the orphans.
    /// </summary>
    private async Task EnsureMainAccountAsync()
    {
        // Any existing bank account, active or not, skips creation; orphans are still adopted on
        // every call.
        if (await _accounts.GetAll().AsNoTracking().AnyAsync())
        {
            await AdoptOrphansAsync();
            return;
        }

        // The default chart is seeded first so that its 512 box can be found; if the chart still
        // has none, the call fails.
        await _chartService.SeedDefaultChartAsync();
        var mainLedger = await _chart.GetAll().AsNoTracking()
                             .FirstOrDefaultAsync(a => a.Code == MainBankCode)
                         ?? throw new AppException("BankAccountNeedsChart");
        // The main account takes both default flags. It is committed before adoption so that
        // AdoptOrphansAsync can find it.
        await _accounts.InsertAsync(new BankAccount
        {
            Id = Guid.NewGuid(),
            CompanyId = CurrentCompany.CompanyId ?? Guid.Empty,
            Label = MainAccountLabel,
            AccountingAccountId = mainLedger.Id,
            IsDefaultForCheques = true,
            IsDefaultForTransfers = true
        });
        await _unitOfWork.SaveChangesAsync();
        await AdoptOrphansAsync();
    }

    /// <summary>
    /// A cash desk movement that goes through a bank, and a reconciliation match, recorded
    /// without an account: the main account (the active one, preferring its label) adopts
    /// them.
    /// </summary>
    private async Task AdoptOrphansAsync()
    {
        // Picks the first active account, preferring one labelled as the main account; when none
        // is active, nothing is adopted.
        var main = await _accounts.GetAll().AsNoTracking()
            .OrderByDescending(a => a.Label == MainAccountLabel)
            .FirstOrDefaultAsync(a => a.IsActive);
        if (main == null)
        {
            return;
        }

        // Selects rows with no account that are not plain cash, or that are transfers to the
        // treasury or between cash desks. The query is tracked, so the assignment below is saved.
        var orphans = await _cashiers.GetAll().Where(c => c.BankAccountId == null && (
            c.CashierType != CashierType.Cash ||
            c.TransactionType == TransactionType.TransferAtTreasury ||
            c.TransactionType == TransactionType.TransferBetweenCashDesks))
            .ToListAsync();
        if (orphans.Count > 0)
        {
            foreach (var orphan in orphans)
            {
                orphan.BankAccountId = main.Id;
            }

            // Reconciliation matches without an account are reassigned only in a pass that also
            // found cashier orphans.
            foreach (var match in await _matches.GetAll().Where(match => match.BankAccountId == null).ToListAsync())
            {
                match.BankAccountId = main.Id;
            }

            await _unitOfWork.SaveChangesAsync();
        }
    }

    /// <summary>
    /// The first 512 code free for a new account's box. Counted off the chart, so one
    /// removed later frees its own code up.
    /// </summary>
    private async Task<string> NextBankCodeAsync()
    {
        // Collects every chart code that starts with 512, including 512 itself.
        var used = (await _chart.GetAll().AsNoTracking()
                .Where(a => a.Code.StartsWith(MainBankCode))
                .Select(a => a.Code)
                .ToListAsync())
            .ToHashSet();
        // Tries 5121 through 51299 in order: if 5121 and 5122 exist, 5123 is returned, and a freed
        // 5121 would be reused first. The call fails once all 99 codes are taken.
        for (var search = 1; search < 100; search++)
        {
            var candidate = $"{MainBankCode}{search}";
            if (!used.Contains(candidate))
            {
                return candidate;
            }
        }

        throw new AppException("BankAccountCodesExhausted");
    }

    /// <summary>"Reset so only one default for this operation" — the desktop's rule.</summary>
    private async Task ClearDefaultsAsync(Guid keep, bool cheques)
    {
        // The query is tracked, so the flags cleared below are saved by the caller's
        // SaveChangesAsync.
        var others = await _accounts.GetAll().Where(a => a.Id != keep && (cheques ? a.IsDefaultForCheques : a.IsDefaultForTransfers)).ToListAsync();
        foreach (var other in others)
        {
            if (cheques)
            {
                other.IsDefaultForCheques = false;
            }
            else
            {
                other.IsDefaultForTransfers = false;
            }
        }
    }

    /// <summary>
    /// A tracked load, so changes callers make to the returned account are persisted when they
    /// save.
    /// </summary>
    private async Task<BankAccount> LoadAsync(Guid id) =>
        await _accounts.FirstOrDefaultAsync(a => a.Id == id)
        ?? throw new AppException("BankAccountNotFound");

    private async Task<Dictionary<Guid, string>> CodesAsync(IEnumerable<Guid> ids)
    {
        // Duplicate Ids collapse before the query runs.
        var wanted = ids.Distinct().ToList();
        return await _chart.GetAll().AsNoTracking().Where(a => wanted.Contains(a.Id))
            .ToDictionaryAsync(a => a.Id, a => a.Code);
    }

    private async Task<InternalTransferDto> MapTransferAsync(InternalTransfer transfer)
    {
        // Loads the labels for both ends in one query; an account that is not found gives an empty
        // label.
        var names = await _accounts.GetAll().AsNoTracking()
            .Where(a => a.Id == transfer.FromBankAccountId || a.Id == transfer.ToBankAccountId)
            .ToDictionaryAsync(a => a.Id, a => a.Label);
        return new InternalTransferDto
        {
            Id = transfer.Id,
            Number = transfer.Number,
            Date = transfer.Date,
            FromBankAccountId = transfer.FromBankAccountId,
            FromLabel = names.GetValueOrDefault(transfer.FromBankAccountId, string.Empty),
            ToBankAccountId = transfer.ToBankAccountId,
            ToLabel = names.GetValueOrDefault(transfer.ToBankAccountId, string.Empty),
            Amount = transfer.Amount,
            Note = transfer.Note,
            IsCancelled = transfer.IsCancelled
        };
    }

    private static string? Trimmed(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// The row version is passed through so that a later save can send it back.
    /// </summary>
    private static BankAccountDto Map(BankAccount account, Dictionary<Guid, string> codes) => new()
    {
        Id = account.Id,
        RowVersion = account.RowVersion,
        Label = account.Label,
        BankName = account.BankName,
        Agency = account.Agency,
        Rib = account.Rib,
        AccountingAccountId = account.AccountingAccountId,
        AccountingCode = codes.GetValueOrDefault(account.AccountingAccountId, string.Empty),
        LowBalanceThreshold = account.LowBalanceThreshold,
        IsActive = account.IsActive,
        IsDefaultForCheques = account.IsDefaultForCheques,
        IsDefaultForTransfers = account.IsDefaultForTransfers
    };
}
