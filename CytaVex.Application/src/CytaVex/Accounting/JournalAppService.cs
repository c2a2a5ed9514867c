using CytaVex.Company;
using CytaVex.Domain;
using CytaVex.Infrastructure;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Accounting;

public class JournalAppService : CrudAppServiceBase<JournalEntry, JournalEntry, Guid>, IJournalAppService
{
    private readonly IRepository<CytaVex.Company.Company, Guid> _companyRepository;
    private readonly INumberSequenceService _sequences;

    public JournalAppService(
        IRepository<JournalEntry, Guid> repository,
        IRepository<CytaVex.Company.Company, Guid> companyRepository,
        INumberSequenceService sequences,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(repository, unitOfWork, currentUser, currentCompany)
    {
        _companyRepository = companyRepository;
        _sequences = sequences;
    }

    /// Returns all journal entries with their lines (most recent first).
    public async Task<List<JournalEntry>> GetEntriesAsync() =>
        await GetEntriesAsync(null, null);

    /// Returns a single entry with its lines (for reversal).
    public async Task<JournalEntry?> GetEntryAsync(Guid id) =>
        await Repository.GetAll()
            .AsNoTracking()
            .Include(e => e.Lines)
            .FirstOrDefaultAsync(e => e.Id == id);

    /// Returns live entries whose Reference exactly matches (FEC reconciliation).
    public async Task<List<JournalEntry>> GetEntriesByReferenceAsync(string reference)
    {
        // A blank reference returns nothing. This stops it from matching entries stored with an
        // empty Reference.
        if (string.IsNullOrWhiteSpace(reference)) return new List<JournalEntry>();
        return await Live().Where(entry => entry.Reference == reference).ToListAsync();
    }

    /// Returns live entries whose Reference starts with prefix (FEC reconciliation by
    /// operation, e.g. a charge's OD-{id} sub-ledger key).
    public async Task<List<JournalEntry>> GetEntriesByReferencePrefixAsync(string prefix)
    {
        // A blank prefix returns nothing. StartsWith("") would otherwise match every live entry.
        if (string.IsNullOrWhiteSpace(prefix)) return new List<JournalEntry>();
        return await Live().Where(entry => entry.Reference.StartsWith(prefix)).ToListAsync();
    }

    /// Posted, not-reversed, not-a-reversal entries with their lines.
    private IQueryable<JournalEntry> Live() =>
        Repository.GetAll().AsNoTracking().Include(e => e.Lines)
            .Where(entry => !entry.IsReversed && entry.ReversalOfEntryId == null)
            .OrderByDescending(entry => entry.Date)
            .ThenByDescending(entry => entry.CreationTime);

    /// Returns posted entries in the optional date range with their lines.
    public async Task<List<JournalEntry>> GetEntriesAsync(DateTime? from, DateTime? to)
    {
        var query = Repository.GetAll().AsNoTracking().Include(e => e.Lines).AsQueryable();
        if (from.HasValue)
        {
            // Both bounds are whole days and both are inclusive. Example: to = 31/03 takes an
            // entry stamped 31/03 14:00.
            var f = from.Value.Date;
            query = query.Where(e => e.Date >= f);
        }
        if (to.HasValue)
        {
            var t = to.Value.Date.AddDays(1);
            query = query.Where(e => e.Date < t);
        }
        return await query.OrderByDescending(e => e.Date).ToListAsync();
    }

    /// Rejects a date falling in the locked accounting period.
    private async Task EnsureAccountingUnlockedAsync(DateTime date)
    {
        // With no current company, no lock applies and every date is accepted.
        if (!CurrentCompany.CompanyId.HasValue) return;
        var company = await _companyRepository.GetAsync(CurrentCompany.CompanyId.Value);
        // The lock date itself is locked. Only dates strictly after it can be posted.
        if (company.AccountingLockedUntil.HasValue && date.Date <= company.AccountingLockedUntil.Value.Date)
            throw new InvalidOperationException(
                $"La période comptable est verrouillée jusqu'au {company.AccountingLockedUntil:dd/MM/yyyy}.");
    }

    /// Posts an entry after enforcing double-entry balance. Rejects an unbalanced entry.
    /// A missing Reference is filled with the next JRN sequence number.
    public async Task<JournalEntry> CreateEntryAsync(JournalEntry entry)
    {
        Validate(entry);
        await EnsureAccountingUnlockedAsync(entry.Date);
        if (string.IsNullOrWhiteSpace(entry.Reference))
            entry.Reference = await _sequences.NextAsync("JRN", entry.Date.Year);
        // An Id the caller supplies is kept. Only an empty Guid gets a new one.
        entry.Id = entry.Id == Guid.Empty ? Guid.NewGuid() : entry.Id;
        foreach (var line in entry.Lines)
        {
            line.Id = line.Id == Guid.Empty ? Guid.NewGuid() : line.Id;
            // Each line is tied to the entry's final Id before insert.
            line.JournalEntryId = entry.Id;
        }
        var saved = await Repository.InsertAsync(entry);
        await UnitOfWork.SaveChangesAsync();
        return saved;
    }

    /// Reverses a posted entry by posting an equal-and-opposite one (append-only).
    /// Marks the original as reversed and returns the reversal entry.
    public async Task<JournalEntry> ReverseEntryAsync(Guid id, string? reason = null)
    {
        var original = await Repository.GetAll()
            .Include(e => e.Lines)
            .FirstOrDefaultAsync(e => e.Id == id);
        if (original is null) throw new InvalidOperationException("Entry not found.");

        // The lock is checked against the original's date, not the reversal's. An entry inside a
        // locked period cannot be reversed at all.
        await EnsureAccountingUnlockedAsync(original.Date);
        // This check rejects a second reversal of the same entry. Nothing here stops a reversal
        // entry from itself being reversed.
        if (original.IsReversed) throw new InvalidOperationException("This entry has already been reversed.");

        // Reverse at today's date, or the original's if that is later.
        var today = DateTime.Today;
        // Keeps the reversal from being dated before the entry it cancels. An entry dated in the
        // future is reversed on that same future date, not today.
        var reversalDate = today < original.Date ? original.Date : today;

        var reversal = new JournalEntry
        {
            Date = reversalDate,
            JournalCode = original.JournalCode,
            Description = string.IsNullOrWhiteSpace(reason)
                ? $"Contre-passation — {original.Reference}"
                : $"Contre-passation — {original.Reference} — {reason}",
            ReversalOfEntryId = original.Id,
            Lines = original.Lines.Select(l => new JournalLine
            {
                AccountId = l.AccountId,
                Debit = l.Credit, // sides swapped
                Credit = l.Debit,
            }).ToList(),
        };
        // Goes through CreateEntryAsync, so the reversal is validated and given its own JRN
        // reference. Its date is also checked against the lock. Swapped sides keep the totals
        // equal, so a balanced original gives a balanced reversal.
        var posted = await CreateEntryAsync(reversal);

        // The original is flagged only after the reversal has been saved. If posting throws, the
        // original stays live and can be reversed again.
        original.IsReversed = true;
        await Repository.UpdateAsync(original);
        await UnitOfWork.SaveChangesAsync();
        return posted;
    }

    /// Back-compat: no longer deletes — reverses (append-only).
    public async Task DeleteEntryAsync(Guid id) =>
        await ReverseEntryAsync(id);

    private static void Validate(JournalEntry entry)
    {
        if (entry.Lines.Count < 2)
            throw new InvalidOperationException("A journal entry needs at least two lines.");
        if (entry.Lines.Any(l => l.AccountId == Guid.Empty))
            throw new InvalidOperationException("Every line must be posted to an account.");
        if (entry.Lines.Any(l => l.Debit < 0 || l.Credit < 0))
            throw new InvalidOperationException("Amounts cannot be negative.");
        // A line may still have both sides at zero. Only the zero-total check below limits that.
        if (entry.Lines.Any(l => l.Debit > 0 && l.Credit > 0))
            throw new InvalidOperationException("A line is either a debit or a credit, not both.");

        var debit = entry.Lines.Sum(l => l.Debit);
        var credit = entry.Lines.Sum(l => l.Credit);
        // The zero check rejects entries whose lines are all zero, which would otherwise pass as
        // balanced. Example: debits 100 and 20 against a credit of 120 pass; 100 against 99.99
        // fails.
        if (debit != credit || debit == 0)
            throw new InvalidOperationException($"Entry is not balanced: debit {debit} vs credit {credit}.");
    }
}
