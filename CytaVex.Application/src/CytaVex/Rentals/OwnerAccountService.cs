using CytaVex.Accounting;
using CytaVex.Cashiers;
using CytaVex.Cashiers.Dtos;
using CytaVex.Clients;
using CytaVex.Domain;
using CytaVex.Listings;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Rentals;

/// <summary>Compte de gestion des propriétaires (fonds encaissés pour leur compte).
///     Un loyer encaissé crédite le compte propriétaire, puis les honoraires de
///     gérance l'en débitent : l'agence est rémunérée, le propriétaire garde le net.</summary>
public class OwnerAccountService : AppServiceBase, IOwnerAccountService
{
    /// <summary>
    /// Both codes are matched against Account.Code in the loaded chart of accounts. PostFeeAsync
    /// needs both accounts before it posts anything, and PayoutAsync uses OwnerAccountCode only to
    /// tag the cashier movement, leaving AccountId null when no account has that code.
    /// </summary>
    public const string OwnerAccountCode = "467";
    public const string ManagementFeeCode = "706";

    private readonly IRepository<OwnerLedgerEntry, Guid> _ledger;
    private readonly IRepository<LeaseRent, Guid> _rents;
    private readonly IRepository<Lease, Guid> _leases;
    private readonly IRepository<Listing, Guid> _listings;
    private readonly IRepository<ListingMandate, Guid> _mandates;
    private readonly IRepository<Client, Guid> _clients;
    private readonly IRepository<Account, Guid> _accounts;
    private readonly IJournalAppService _journal;
    private readonly ICashierAppService _cashiers;
    private readonly IUnitOfWork _unitOfWork;

    public OwnerAccountService(IRepository<OwnerLedgerEntry, Guid> ledger,
        IRepository<LeaseRent, Guid> rents,
        IRepository<Lease, Guid> leases,
        IRepository<Listing, Guid> listings,
        IRepository<ListingMandate, Guid> mandates,
        IRepository<Client, Guid> clients,
        IRepository<Account, Guid> accounts,
        IJournalAppService journal,
        ICashierAppService cashiers,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _ledger = ledger;
        _rents = rents;
        _leases = leases;
        _listings = listings;
        _mandates = mandates;
        _clients = clients;
        _accounts = accounts;
        _journal = journal;
        _cashiers = cashiers;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// Follows the chain rent, then lease, then listing, and returns without writing anything if
    /// any link is missing or the amount is not positive. It writes a Collected entry and, when the
    /// computed fee is positive, a Fee entry for the same period and label. It saves both in one
    /// call and only then posts the fee to the journal.
    /// </summary>
    public async Task RecordRentCollectionAsync(Guid leaseRentId, decimal amount, DateTime date,
        Guid? cashierId)
    {
        // A zero or negative collection is ignored silently, whereas PayoutAsync throws on the
        // same input.
        if (amount <= 0)
            return;

        var rent = await _rents.GetAll().AsNoTracking().FirstOrDefaultAsync(r => r.Id == leaseRentId);
        if (rent == null)
            return;
        var lease = await _leases.GetAll().AsNoTracking().FirstOrDefaultAsync(l => l.Id == rent.LeaseId);
        if (lease == null)
            return;
        var listing = await _listings.GetAll().AsNoTracking().FirstOrDefaultAsync(l => l.Id == lease.ListingId);
        if (listing == null)
            return;
        // Bien hors gestion : rien à porter au compte du propriétaire.
        if (listing.ManagementMode != ListingManagementMode.Trust)
            return;

        // The mandate is chosen for the collection date, not for today. Its owner wins over
        // listing.ClientId, and if neither exists the method throws before any entry is written.
        var mandate = await CurrentMandateAsync(listing.Id, date);
        var ownerId = mandate?.OwnerId ?? listing.ClientId
            ?? throw new AppException("OwnerAccountOwnerUnknown");
        var ownerName = mandate?.OwnerName;
        // Falls back to the client record when the mandate gives no usable name. First name "Anne"
        // with a blank last name becomes "Anne" after Trim, and a missing client gives an empty
        // string.
        if (string.IsNullOrWhiteSpace(ownerName))
        {
            var client = await _clients.GetAll().AsNoTracking().FirstOrDefaultAsync(c => c.Id == ownerId);
            ownerName = client == null ? string.Empty : $"{client.FirstName} {client.LastName}".Trim();
        }

        // Without a mandate the rate is 0. The Fee entry and the journal posting depend only on
        // FeeOn returning a value above zero.
        var feePercent = mandate?.FeePercent ?? 0;
        var fee = OwnerLedgerEntry.FeeOn(amount, feePercent);

        // Crédit du compte propriétaire : loyer encaissé, les honoraires suivent à part
        await _ledger.InsertAsync(new OwnerLedgerEntry
        {
            Id = Guid.NewGuid(),
            CompanyId = CurrentCompany.CompanyId ?? Guid.Empty,
            OwnerId = ownerId,
            OwnerName = ownerName ?? string.Empty,
            ListingId = lease.ListingId,
            ListingName = listing.Name,
            LeaseId = lease.Id,
            LeaseRentId = rent.Id,
            Date = date.Date,
            Period = rent.Period,
            Kind = OwnerLedgerKind.Collected,
            Amount = amount,
            MandateId = mandate?.Id,
            CashierId = cashierId,
            Label = $"{lease.Number} — {rent.Period:MM/yyyy}"
        });
        // The Fee entry repeats the rent, lease and period of the Collected entry and adds
        // FeePercent, so a statement can show the fee next to the rent it was taken from.
        if (fee > 0)
        {
            await _ledger.InsertAsync(new OwnerLedgerEntry
            {
                Id = Guid.NewGuid(),
                CompanyId = CurrentCompany.CompanyId ?? Guid.Empty,
                OwnerId = ownerId,
                OwnerName = ownerName ?? string.Empty,
                ListingId = lease.ListingId,
                ListingName = listing.Name,
                LeaseId = lease.Id,
                LeaseRentId = rent.Id,
                Date = date.Date,
                Period = rent.Period,
                Kind = OwnerLedgerKind.Fee,
                Amount = fee,
                FeePercent = feePercent,
                MandateId = mandate?.Id,
                CashierId = cashierId,
                Label = $"{lease.Number} — {rent.Period:MM/yyyy}"
            });
        }

        // This one save persists both ledger rows. The journal posting runs only afterwards, so
        // the rows are already stored whatever PostFeeAsync then does.
        await _unitOfWork.SaveChangesAsync();

        if (fee > 0)
            await PostFeeAsync(fee, date, listing.Name);
    }

    /// <summary>
    /// Loads every mandate of the listing and filters them in memory with IsCurrentOn. When several
    /// are current on the date, the one with the latest StartDate is returned. When none is
    /// current, the result is null.
    /// </summary>
    private async Task<ListingMandate?> CurrentMandateAsync(Guid listingId, DateTime date)
    {
        var mandates = await _mandates.GetAll().AsNoTracking()
            .Where(mandate => mandate.ListingId == listingId)
            .ToListAsync();
        return mandates.Where(mandate => mandate.IsCurrentOn(date))
            .OrderByDescending(mandate => mandate.StartDate)
            .FirstOrDefault();
    }

    /// <summary>
    /// Loads the whole chart of accounts and looks up both codes. It then records a balanced entry
    /// for the same amount: a fee of 80 debits the owner account by 80 and credits the fee account
    /// by 80. If either account is missing, the ledger rows stay and no journal entry is made.
    /// </summary>
    private async Task PostFeeAsync(decimal fee, DateTime date, string listingName)
    {
        var accounts = await _accounts.GetAll().AsNoTracking().ToListAsync();
        var owner = accounts.FirstOrDefault(a => a.Code == OwnerAccountCode);
        var managerFee = accounts.FirstOrDefault(a => a.Code == ManagementFeeCode);
        if (owner == null || managerFee == null)
            return; // comptes non paramétrés : seul le grand-livre de gestion est tenu

        await _journal.CreateEntryAsync(new JournalEntry
        {
            Date = date.Date,
            JournalCode = JournalCode.Financial,
            Description = $"Honoraires de gérance — {listingName}",
            Lines = new List<JournalLine>
            {
                new() { AccountId = owner.Id, Debit = fee },
                new() { AccountId = managerFee.Id, Credit = fee }
            }
        });
    }

    /// <summary>
    /// Reads every ledger entry and builds one balance per owner, highest Due first. An owner with
    /// no entries does not appear in the list.
    /// </summary>
    public async Task<List<OwnerBalanceDto>> GetBalancesAsync()
    {
        var entries = await _ledger.GetAll().AsNoTracking().ToListAsync();
        return entries.GroupBy(entry => entry.OwnerId)
            .Select(group => Balance(group.Key, group.ToList()))
            .OrderByDescending(balance => balance.Due)
            .ToList();
    }

    public async Task<OwnerBalanceDto?> GetBalanceAsync(Guid ownerId)
    {
        var entries = await _ledger.GetAll().AsNoTracking()
            .Where(entry => entry.OwnerId == ownerId)
            .ToListAsync();
        // Returns null rather than a zero balance, so callers can tell an owner with no movements
        // from one whose balance is zero.
        return entries.Count == 0 ? null : Balance(ownerId, entries);
    }

    /// <summary>
    /// The three totals are plain sums per kind. Due comes from OwnerLedgerEntry.Balance and is not
    /// rebuilt from those totals here. OwnerName is the last non-blank name in the order the
    /// entries were loaded, since no ordering is applied.
    /// </summary>
    private static OwnerBalanceDto Balance(Guid ownerId, List<OwnerLedgerEntry> entries) => new()
    {
        OwnerId = ownerId,
        OwnerName = entries.Select(entry => entry.OwnerName)
            .LastOrDefault(name => !string.IsNullOrWhiteSpace(name)) ?? string.Empty,
        Collected = entries.Where(e => e.Kind == OwnerLedgerKind.Collected).Sum(e => e.Amount),
        Fees = entries.Where(e => e.Kind == OwnerLedgerKind.Fee).Sum(e => e.Amount),
        PaidOut = entries.Where(e => e.Kind == OwnerLedgerKind.PaidOut).Sum(e => e.Amount),
        Due = OwnerLedgerEntry.Balance(entries),
        LastMovement = entries.Count == 0 ? null : entries.Max(e => e.Date)
    };

    /// <summary>
    /// Checks the amount against the owner's current balance. It creates the cashier expense first,
    /// so that its Id can be stored on the PaidOut entry, then saves that entry. With a balance of
    /// 920, a payout of 500 is accepted and one of 1000 throws.
    /// </summary>
    public async Task<OwnerLedgerLineDto> PayoutAsync(Guid ownerId, decimal amount,
        CashierType method = CashierType.CreditTransfer)
    {
        if (amount <= 0)
            throw new AppException("OwnerPayoutMustBePositive");
        var entries = await _ledger.GetAll().AsNoTracking()
            .Where(entry => entry.OwnerId == ownerId)
            .ToListAsync();
        // The balance is computed from the entries read just above, at the moment of the call. Any
        // payout recorded after that read is not included in it.
        if (amount > OwnerLedgerEntry.Balance(entries))
            throw new AppException("OwnerPayoutExceedsBalance");

        var ownerName = entries.Select(entry => entry.OwnerName)
            .LastOrDefault(name => !string.IsNullOrWhiteSpace(name)) ?? string.Empty;
        var accounts = await _accounts.GetAll().AsNoTracking().ToListAsync();
        var account = accounts.FirstOrDefault(a => a.Code == OwnerAccountCode);

        // The payout is dated with the server's local date, not with a date supplied by the
        // caller. The ledger entry below uses the same date.
        var cashier = await _cashiers.CreateAsync(new CreateCashierDto
        {
            CashierType = method,
            Date = DateTime.Now.Date,
            Amount = amount,
            TransactionType = TransactionType.Expense,
            EntityType = CashierEntityType.Customer,
            EntityId = ownerId,
            AccountId = account?.Id,
            Comment = $"Reversement de gérance — {ownerName}".Trim()
        });

        var line = new OwnerLedgerEntry
        {
            Id = Guid.NewGuid(),
            CompanyId = CurrentCompany.CompanyId ?? Guid.Empty,
            OwnerId = ownerId,
            OwnerName = ownerName,
            Date = DateTime.Now.Date,
            Kind = OwnerLedgerKind.PaidOut,
            Amount = amount,
            CashierId = cashier.Id,
            Label = $"Reversement — {ownerName}".Trim()
        };
        await _ledger.InsertAsync(line);
        await _unitOfWork.SaveChangesAsync();
        return Map(line);
    }

    /// <summary>
    /// Compares by day on both bounds. Entries before the start day make up the opening balance,
    /// entries from the start day through the end day inclusive become the lines, and later entries
    /// are left out. The closing balance is the opening balance plus the balance of the lines.
    /// </summary>
    public async Task<OwnerStatementDto> GetStatementAsync(Guid ownerId, DateTime from, DateTime to)
    {
        var start = from.Date;
        var end = to.Date;
        var entries = await _ledger.GetAll().AsNoTracking()
            .Where(entry => entry.OwnerId == ownerId)
            .ToListAsync();

        var before = entries.Where(entry => entry.Date < start).ToList();
        // Sorts by date, then by the enum order of Kind, so entries made on the same day always
        // appear in a fixed order by kind.
        var inside = entries.Where(entry => entry.Date >= start && entry.Date <= end)
            .OrderBy(entry => entry.Date)
            .ThenBy(entry => entry.Kind)
            .ToList();
        var opening = OwnerLedgerEntry.Balance(before);

        return new OwnerStatementDto
        {
            OwnerId = ownerId,
            OwnerName = entries.Select(entry => entry.OwnerName)
                .LastOrDefault(name => !string.IsNullOrWhiteSpace(name)) ?? string.Empty,
            From = start,
            To = end,
            OpeningBalance = opening,
            Lines = inside.Select(Map).ToList(),
            Collected = inside.Where(e => e.Kind == OwnerLedgerKind.Collected).Sum(e => e.Amount),
            Fees = inside.Where(e => e.Kind == OwnerLedgerKind.Fee).Sum(e => e.Amount),
            PaidOut = inside.Where(e => e.Kind == OwnerLedgerKind.PaidOut).Sum(e => e.Amount),
            ClosingBalance = opening + OwnerLedgerEntry.Balance(inside)
        };
    }

    /// <summary>
    /// Copies SignedAmount from the entry, so the sign of each kind is decided in OwnerLedgerEntry
    /// and not here.
    /// </summary>
    private static OwnerLedgerLineDto Map(OwnerLedgerEntry entry) => new()
    {
        Id = entry.Id,
        Date = entry.Date,
        Period = entry.Period,
        Kind = entry.Kind,
        ListingName = entry.ListingName,
        Amount = entry.Amount,
        FeePercent = entry.FeePercent,
        Label = entry.Label,
        CashierId = entry.CashierId,
        SignedAmount = entry.SignedAmount
    };
}
