using CytaVex.Company;
using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Accounting;

/// <summary>
/// Persistance du rapprochement bancaire.
///
/// Le moteur (BankReconciliation) sait déjà apparier. Ce service porte ce qu'il manquait : la
/// mémoire du travail déjà accompli.
///
/// Deux opérations distinctes, et c'est le point essentiel :
///  - MatchAsync calcule le matching sans rien persister ;
///  - ConfirmAsync n'écrit que ce que TU as validé.
///
/// Merger le tout d'un coup auto-lettrerait à l'aveugle : le moteur forme des rapprochements
/// sûrs 1:1 — un règlement de loyer du bon montant exact — et un validant « tout » les
/// sceau­lerait sans regarder. La sûreté de ce logiciel est qu'aucun lettrage ne vit sans avoir
/// été vu par un humain, même quand l'appariement lui donne raison.
/// </summary>
public class BankReconciliationAppService : AppServiceBase, IBankReconciliationAppService
{
    private readonly IRepository<ReconciledMatch, Guid> _matches;
    private readonly IUnitOfWork _unitOfWork;

    public BankReconciliationAppService(
        IRepository<ReconciledMatch, Guid> matches, IUnitOfWork unitOfWork,
        ICurrentUser currentUser, ICurrentCompany currentCompany) : base(currentUser, currentCompany)
    {
        _matches = matches;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// Computes pairings without writing anything; only ConfirmAsync persists, so a user must see
    /// each pairing before it is recorded.
    /// </summary>
    public async Task<PersistedReconciliationDto> MatchAsync(
        Guid bankAccountId, List<BankStatementLine> statement, List<BankBookLine> books)
    {
        var fingerprints = BankReconciliation.Fingerprints(statement);
        var batchFingerprints = fingerprints.Values.ToList();
        var batchBookIds = books.Select(line => line.Id).ToList();

        // A statement line already recorded by fingerprint, or a book line already paired, is
        // excluded from matching so no line is offered twice.
        var known = await _matches.GetAll().AsNoTracking()
            .Where(match => match.BankAccountId == bankAccountId
                && (batchFingerprints.Contains(match.StatementFingerprint) || batchBookIds.Contains(match.BookLineId)))
            .Select(match => new { match.StatementFingerprint, match.BookLineId })
            .ToListAsync();

        var knownFingerprints = known.Select(match => match.StatementFingerprint).ToHashSet(StringComparer.Ordinal);
        var knownBookLines = known.Select(match => match.BookLineId).ToHashSet();

        // Matching runs only on what remains; AlreadyReconciled counts the statement lines left
        // out here.
        var statementToMatch = statement.Where(line => !knownFingerprints.Contains(fingerprints[line])).ToList();
        var booksToMatch = books.Where(line => !knownBookLines.Contains(line.Id)).ToList();

        var result = BankReconciliation.Match(statementToMatch, booksToMatch, 4);

        foreach (var match in result.Matched)
        {
            // The fingerprint is carried on each proposal so ConfirmAsync stores the same key that
            // was used to filter here.
            match.Fingerprint = fingerprints[match.Statement];
        }

        return new PersistedReconciliationDto
        {
            Result = result,
            AlreadyReconciled = statement.Count - statementToMatch.Count
        };
    }

    public async Task<int> ConfirmAsync(Guid bankAccountId, IEnumerable<ReconciliationMatch> matches)
    {
        var batch = matches.ToList();
        // A proposal without a fingerprint gets one recomputed from its statement line, the same
        // way as in the loop below.
        var wanted = batch.Select(match => match.Fingerprint ?? BankReconciliation.Fingerprint(match.Statement)).ToList();

        var existing = await _matches.GetAll().AsNoTracking()
            .Where(match => match.BankAccountId == bankAccountId && wanted.Contains(match.StatementFingerprint))
            .Select(match => match.StatementFingerprint)
            .ToListAsync();

        // Confirmer deux fois la même page ne doit pas dupliquer : on ne prend que ce qui
        // n'a pas encore été retenu.
        var knownFingerprints = existing.ToHashSet(StringComparer.Ordinal);
        var stored = 0;

        foreach (var match in batch)
        {
            var fingerprint = match.Fingerprint ?? BankReconciliation.Fingerprint(match.Statement);
            if (knownFingerprints.Contains(fingerprint))
            {
                continue;
            }

            await _matches.InsertAsync(new ReconciledMatch
            {
                Id = Guid.NewGuid(),
                CompanyId = CurrentCompany.CompanyId ?? Guid.Empty,
                BankAccountId = bankAccountId,
                StatementFingerprint = fingerprint,
                BookLineId = match.Book.Id,
                StatementDate = match.Statement.Date,
                StatementLabel = match.Statement.Label,
                Amount = match.Statement.Amount,
                MatchedAt = DateTime.Now
            });

            // Adding the key as it is inserted also drops duplicates inside the same batch, not
            // only those already in the database.
            knownFingerprints.Add(fingerprint);
            stored++;
        }

        // Saving only when something was inserted makes confirming an already recorded page a
        // no-op that returns 0.
        if (stored > 0)
        {
            await _unitOfWork.SaveChangesAsync();
        }

        return stored;
    }

    /// <summary>
    /// Undoing is keyed on the book line; when nothing matches, the call returns without error.
    /// </summary>
    public async Task UnmatchAsync(Guid bookLineId)
    {
        // Only the first record for this book line is removed.
        var match = await _matches.GetAll().FirstOrDefaultAsync(candidate => candidate.BookLineId == bookLineId);
        if (match is null)
        {
            return;
        }

        await _matches.DeleteAsync(match);
        await _unitOfWork.SaveChangesAsync();
    }

    public async Task<List<ReconciledMatchDto>> GetHistoryAsync(Guid? bankAccountId = null)
    {
        // A null account id returns the history of every account, newest pairing first.
        var matches = await _matches.GetAll().AsNoTracking()
            .Where(match => bankAccountId == null || match.BankAccountId == bankAccountId)
            .OrderByDescending(match => match.MatchedAt)
            .ToListAsync();

        return matches.Select(match => new ReconciledMatchDto
        {
            Id = match.Id,
            BankAccountId = match.BankAccountId ?? Guid.Empty,
            StatementDate = match.StatementDate,
            StatementLabel = match.StatementLabel,
            Amount = match.Amount,
            BookLineId = match.BookLineId,
            MatchedAt = match.MatchedAt
        }).ToList();
    }
}
