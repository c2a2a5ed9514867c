/*
 * Persists the online review's state for the current company: the justifications that dismiss an
 * alert for a given journal entry and rule, and the review's settings. Reads use untracked queries
 * and return plain data. The two writes check their input, change entities and then call
 * SaveChangesAsync once on the unit of work. A dismissal is keyed by its entry id and rule key,
 * and GetDismissalsAsync returns those pairs so callers can skip alerts that are already
 * justified.
 */
using CytaVex.Domain;

namespace CytaVex.Accounting;

using Microsoft.EntityFrameworkCore;

/// <summary>
/// Magasin du contrôle en ligne : les justifications des alertes et les
/// paramètres du contrôle, tenus au niveau de la société.
/// </summary>
public class LedgerReviewStoreService : AppServiceBase, ILedgerReviewStore
{
    private readonly IRepository<Account, Guid> _accounts;
    private readonly IRepository<ReviewDismissal, Guid> _dismissals;
    private readonly IRepository<ReviewPolicy, Guid> _policies;
    private readonly IUnitOfWork _unitOfWork;

    public LedgerReviewStoreService(
        IRepository<Account, Guid> accounts,
        IRepository<ReviewDismissal, Guid> dismissals,
        IRepository<ReviewPolicy, Guid> policies,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany) : base(currentUser, currentCompany)
    {
        _accounts = accounts;
        _dismissals = dismissals;
        _policies = policies;
        _unitOfWork = unitOfWork;
    }

    public async Task<List<Account>> GetAccountsAsync()
        => await _accounts.GetAll().AsNoTracking().ToListAsync();

    /// <summary>
    /// Only the entry and rule pairs are returned, without comments; GetDismissalCommentAsync
    /// fetches a comment separately.
    /// </summary>
    public async Task<List<(Guid EntryId, string RuleKey)>> GetDismissalsAsync()
    {
        var dismissals = await _dismissals.GetAll().AsNoTracking().ToListAsync();
        return dismissals.Select(d => (d.JournalEntryId, d.RuleKey)).ToList();
    }

    public async Task<string> GetDismissalCommentAsync(Guid entryId, string ruleKey)
    {
        var dismissal = await _dismissals.GetAll().AsNoTracking()
            .FirstOrDefaultAsync(d => d.JournalEntryId == entryId && d.RuleKey == ruleKey);
        // Null when that pair was never justified.
        return dismissal?.Comment;
    }

    public async Task AddDismissalAsync(Guid entryId, string ruleKey, string comment)
    {
        if (string.IsNullOrWhiteSpace(comment))
        {
            // Une alerte ne se justifie pas sans motif.
            throw new AppException("ReviewNeedsComment");
        }

        // Idempotent : valider deux fois la même remarque ne crée pas deux lignes.
        var existing = await _dismissals.FirstOrDefaultAsync(d =>
            d.JournalEntryId == entryId && d.RuleKey == ruleKey);
        // An existing pair returns quietly and keeps its first comment, so the new comment is not
        // stored.
        if (existing != null) return;

        // The author falls back from the user name to the user id as text, then to "?", and the
        // comment is stored trimmed.
        await _dismissals.InsertAsync(new ReviewDismissal
        {
            Id = Guid.NewGuid(),
            CompanyId = CurrentCompany.CompanyId ?? Guid.Empty,
            JournalEntryId = entryId,
            RuleKey = ruleKey,
            Comment = comment.Trim(),
            JustifiedBy = string.IsNullOrWhiteSpace(CurrentUser.UserName)
                ? CurrentUser.UserId?.ToString() ?? "?"
                : CurrentUser.UserName,
            JustifiedAt = DateTime.Now
        });

        await _unitOfWork.SaveChangesAsync();
    }

    /// <summary>
    /// When no policy row exists yet, a new unsaved ReviewPolicy with its default values is
    /// returned, so callers never get null.
    /// </summary>
    public async Task<ReviewPolicy> GetPolicyAsync()
        => await _policies.GetAll().AsNoTracking().FirstOrDefaultAsync() ?? new ReviewPolicy();

    public async Task SavePolicyAsync(int duplicateWindowDays, int atypicalFactor)
    {
        // The window may be zero but not negative, and the factor must be at least 2: (0, 2)
        // passes, while (7, 1) throws.
        if (duplicateWindowDays < 0 || atypicalFactor < 2)
        {
            throw new AppException("ReviewPolicyInvalid");
        }

        // This query is tracked, unlike the reads, so the field changes below are picked up by
        // SaveChangesAsync.
        var policy = await _policies.GetAll().FirstOrDefaultAsync();
        // The first save creates the policy row; later saves update the first row found.
        if (policy == null)
        {
            policy = new ReviewPolicy { Id = Guid.NewGuid(), CompanyId = CurrentCompany.CompanyId ?? Guid.Empty };
            await _policies.InsertAsync(policy);
        }

        policy.DuplicateWindowDays = duplicateWindowDays;
        policy.AtypicalFactor = atypicalFactor;

        await _unitOfWork.SaveChangesAsync();
    }
}
