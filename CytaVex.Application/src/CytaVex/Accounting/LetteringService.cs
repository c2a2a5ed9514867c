/*
 * Letters the lines of third-party accounts whose codes start with 40 or 41. A group of lines from
 * one account whose debits equal their credits gets a shared letter code and timestamp, and can
 * later be unlettered as a group. GetThirdPartyAccountsAsync and GetLinesAsync feed the selection.
 * LetterAsync checks the chosen set and assigns the first free code for that account through
 * NextLetter, and UnletterAsync clears a code. Codes are unique per account only, so the same
 * letter can appear on different accounts.
 */
using CytaVex.Domain;

namespace CytaVex.Accounting;

using Microsoft.EntityFrameworkCore;

/// <summary>
/// Lettrage des comptes de tiers (40/41).
///
/// La lettre est la marque propre au lettrage : un groupe de lignes d'un même
/// compte dont les débits et les crédits se soldent. Distinct du pointage,
/// qui marque le rapprochement bancaire.
/// </summary>
public class LetteringService : AppServiceBase, ILetteringService
{
    private readonly IRepository<JournalLine, Guid> _lines;
    private readonly IRepository<JournalEntry, Guid> _entries;
    private readonly IRepository<Account, Guid> _accounts;
    private readonly IUnitOfWork _unitOfWork;

    public LetteringService(
        IRepository<JournalLine, Guid> lines,
        IRepository<JournalEntry, Guid> entries,
        IRepository<Account, Guid> accounts,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany) : base(currentUser, currentCompany)
    {
        _lines = lines;
        _entries = entries;
        _accounts = accounts;
        _unitOfWork = unitOfWork;
    }

    public async Task<List<ThirdPartyAccountDto>> GetThirdPartyAccountsAsync()
    {
        // Only accounts with at least one journal line are offered; the 40/41 prefix filter runs
        // in memory after the ordered query, using an ordinal comparison.
        var used = await _lines.GetAll().AsNoTracking()
            .Select(l => l.AccountId).Distinct().ToListAsync();

        return (await _accounts.GetAll().AsNoTracking()
                .Where(a => used.Contains(a.Id))
                .OrderBy(a => a.Code)
                .ToListAsync())
            .Where(a => a.Code.StartsWith("40", StringComparison.Ordinal)
                || a.Code.StartsWith("41", StringComparison.Ordinal))
            .Select(a => new ThirdPartyAccountDto { Id = a.Id, Code = a.Code, Name = a.Name })
            .ToList();
    }

    public async Task<List<LetterableLineDto>> GetLinesAsync(Guid accountId, bool includeLettered)
    {
        // Include loads the entry so its date, reference and description can be copied; a missing
        // reference or description becomes an empty string.
        var query = _lines.GetAll().AsNoTracking()
            .Include(l => l.JournalEntry)
            .Where(l => l.AccountId == accountId);

        if (!includeLettered) query = query.Where(l => l.LetterCode == null);

        // Sorting on a bool puts unlettered lines (false) before lettered ones, and each group is
        // ordered by entry date.
        return (await query.ToListAsync())
            .OrderBy(l => l.LetterCode != null)
            .ThenBy(l => l.JournalEntry.Date)
            .Select(l => new LetterableLineDto
            {
                LineId = l.Id,
                EntryId = l.JournalEntryId,
                Date = l.JournalEntry.Date,
                Reference = l.JournalEntry.Reference ?? string.Empty,
                Description = l.JournalEntry.Description ?? string.Empty,
                Debit = l.Debit,
                Credit = l.Credit,
                LetterCode = l.LetterCode,
                LetteredAt = l.LetteredAt
            })
            .ToList();
    }

    public async Task<string> LetterAsync(IReadOnlyCollection<Guid> lineIds)
    {
        if (lineIds.Count < 2) throw new AppException("LetteringNeedsTwoLines");

        var lines = await _lines.GetAll().Where(l => lineIds.Contains(l.Id)).ToListAsync();
        // Duplicate ids also make the counts differ: {a, a, b} finds two rows against three ids
        // and throws.
        if (lines.Count != lineIds.Count) throw new AppException("LetteringLineNotFound");

        var accountId = lines[0].AccountId;
        if (lines.Any(l => l.AccountId != accountId))
        {
            throw new AppException("LetteringSingleAccount");
        }

        // Lettrer des lignes déjà lettrées changerait leur appariement en silence :
        // il faut d'abord les dé-lettrer.
        if (lines.Any(l => l.LetterCode != null)) throw new AppException("LetteringAlreadyLettered");

        // The sums are compared exactly as decimals: a debit of 100 against credits of 60 and 40
        // balances, while 100 against 99.99 throws.
        if (lines.Sum(l => l.Debit) != lines.Sum(l => l.Credit))
        {
            throw new AppException("LetteringNotBalanced");
        }

        // Only codes already used on this account count; codes on other accounts are ignored.
        var used = await _lines.GetAll().AsNoTracking()
            .Where(l => l.AccountId == accountId && l.LetterCode != null)
            .Select(l => l.LetterCode!).Distinct().ToListAsync();

        // A code freed by UnletterAsync is reused first: with A and C taken, B is returned.
        var code = NextLetter(used);
        // Every line of the group gets the same timestamp.
        var now = DateTime.Now;

        foreach (var line in lines)
        {
            line.LetterCode = code;
            line.LetteredAt = now;
            await _lines.UpdateAsync(line);
        }

        await _unitOfWork.SaveChangesAsync();
        return code;
    }

    /// <summary>
    /// Returns the number of lines cleared; an unknown code clears nothing, returns 0 and raises no
    /// error.
    /// </summary>
    public async Task<int> UnletterAsync(Guid accountId, string letterCode)
    {
        var lines = await _lines.GetAll()
            .Where(l => l.AccountId == accountId && l.LetterCode == letterCode)
            .ToListAsync();

        foreach (var line in lines)
        {
            line.LetterCode = null;
            line.LetteredAt = null;
            await _lines.UpdateAsync(line);
        }

        await _unitOfWork.SaveChangesAsync();
        return lines.Count;
    }

    /// <summary>A, B, … Z, puis AA, AB, … — la première lettre libre.</summary>
    public static string NextLetter(IReadOnlyCollection<string> existing)
    {
        // Tries 0, 1, 2 and so on in order and stops at the first code not taken, which always
        // exists because the set is finite.
        var taken = existing.ToHashSet(StringComparer.Ordinal);
        for (var n = 0; ; n++)
        {
            var code = ToLetters(n);
            if (!taken.Contains(code)) return code;
        }
    }

    // 0 → A, 25 → Z, 26 → AA, 27 → AB… (numération bijective à base 26).
    private static string ToLetters(int n)
    {
        // Each pass takes n % 26 as the next letter to the left, then divides and subtracts 1 so
        // that no digit stands for zero: 27 gives B with n becoming 0, which gives A, so the
        // result is AB.
        var letters = string.Empty;
        do
        {
            letters = (char)('A' + n % 26) + letters;
            n = n / 26 - 1;
        } while (n >= 0);
        return letters;
    }
}
