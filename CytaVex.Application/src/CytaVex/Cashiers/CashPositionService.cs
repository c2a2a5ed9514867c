/*
 * Derives cash and bank balances from the cashier movements and handles the till count.
 * GetPositionAsync folds every non-removed, non-rejected movement into a Cash total and a Bank
 * total, and CountAsync compares that Cash figure with the amount counted. When the two differ,
 * RecordDifferenceAsync inserts a balancing cash movement and hands it to the posting service.
 * SaveCountAsync then archives the count with a link to that movement, and GetCountHistoryAsync
 * reads the archived counts back, newest first.
 */
using CytaVex.Accounting;
using CytaVex.Domain;
using CytaVex.Infrastructure;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Cashiers;

/// <summary>
/// Position de trésorerie et arrêté de caisse. La position se dérive des mouvements ;
/// l'écart constaté à l'arrêté est réinjecté en écriture d'écart — le solde théorique servi
/// par <see cref="CashierPostingService"/> reste ainsi, lui, le solde comptable.
/// </summary>
public class CashPositionService :CytaVex.AppServiceBase, ICashPositionService
{
    /// <summary>
    /// _counts stores archived counts, while _cashiers holds the movements the position is built
    /// from.
    /// </summary>
    private readonly IRepository<CashCount, Guid> _counts;
    private readonly ICashierPostingService _posting;
    private readonly IRepository<Account, Guid> _accounts;
    private readonly IRepository<Cashier, Guid> _cashiers;
    private readonly IUnitOfWork _unitOfWork;
    private readonly INumberSequenceService _sequences;

    public CashPositionService(
        IRepository<Cashier, Guid> cashiers,
        IRepository<Account, Guid> accounts,
        IRepository<CashCount, Guid> counts,
        ICashierPostingService posting,
        INumberSequenceService sequences,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(currentUser, currentCompany)
    {
        _cashiers = cashiers;
        _accounts = accounts;
        _counts = counts;
        _posting = posting;
        _sequences = sequences;
        _unitOfWork = unitOfWork;
    }

    public async Task<CashPositionDto> GetPositionAsync(DateTime? upTo = null)
    {
        var end = (upTo ?? DateTime.Today).Date;

        // Chèques encaissés ou en portefeuille seulement (un chèque rejeté ne bouge rien),
        // jusqu'à la date donnée.
        IQueryable<Cashier> q = _cashiers.GetAll().AsNoTracking()
            .Where(c => !c.IsRemoved
                && (c.ChequeStatus == null || c.ChequeStatus != ChequeStatus.Rejeté));
        // With no upTo, movements are read with no date bound. With upTo, Date < end + 1 day keeps
        // everything dated on end itself, up to midnight.
        if (upTo is not null)
            q = q.Where(c => c.Date < end.AddDays(1));

        // Only the three columns the fold needs are fetched, and the totals are summed in memory.
        var receipts = await q
            .Select(c => new { c.TransactionType, c.CashierType, c.Amount })
            .ToListAsync();

        var position = new CashPositionDto();
        foreach (var receipt in receipts)
        {
            // A null or non-positive amount is skipped, so direction comes only from
            // TransactionType and never from the sign of Amount.
            decimal amount = receipt.Amount ?? 0;
            if (amount <= 0)
                continue;

            // Transfert : caisse et banque bougent en sens contraire.
            if (receipt.TransactionType == TransactionType.VersementEnBanque)
            {
                // Transfers ignore CashierType: a deposit of 40 gives Cash −40 and Bank +40,
                // whichever side the movement was filed on.
                position.Cash -= amount;
                position.Bank += amount;
                continue;
            }

            if (receipt.TransactionType == TransactionType.RetraitEnCaisse)
            {
                position.Cash += amount;
                position.Bank -= amount;
                continue;
            }

            // Any other transaction type contributes 0 but still falls through to the Cash/Bank
            // choice below.
            decimal signed = receipt.TransactionType switch
            {
                TransactionType.Entrée or TransactionType.Encaissement => amount,
                TransactionType.Sortie => -amount,
                _ => 0m,
            };

            // Every type other than Caisse counts as bank. For example, an Entrée of 100 on Caisse
            // plus a Sortie of 30 on another type gives Cash 100 and Bank −30.
            if (receipt.CashierType == CashierType.Caisse)
                position.Cash += signed;
            else
                position.Bank += signed;
        }

        return position;
    }

    /// <summary>
    /// Expected is the Cash balance at the end of date, so movements later that same day are
    /// included.
    /// </summary>
    public async Task<CashCountDto> CountAsync(DateTime date, decimal counted)
    {
        var position = await GetPositionAsync(date);
        return new CashCountDto { Date = date.Date, Expected = position.Cash, Counted = counted };
    }

    public async Task<Guid> RecordDifferenceAsync(DateTime date, decimal counted, string note = "")
    {
        // Throws when the count matches, so callers must check first, as SaveCountAsync does.
        var count = await CountAsync(date, counted);
        if (count.IsExact)
            throw new AppException("La caisse est juste : il n'y a aucun écart à enregistrer.");

        // Manquant → charge (658) ; surplus → produit (758), versé sur le compte de caisse.
        string code = count.IsShort ? "658" : "758";
        var accountId = await _accounts.GetAll().AsNoTracking()
            .Where(a => a.Code == code)
            .Select(a => (Guid?)a.Id)
            .FirstOrDefaultAsync();
        if (accountId is null)
            throw new AppException($"Le compte {code} est absent du plan comptable. Initialisez le plan par défaut.");

        // The balancing movement is a Caisse Sortie when short and an Entrée otherwise, for the
        // absolute difference. Its reference comes from the REC sequence for the count's year, and
        // it enters later GetPositionAsync results like any other cash movement.
        var receipt = new Cashier
        {
            Id = Guid.NewGuid(),
            Date = date.Date,
            CashierType = CashierType.Caisse,
            TransactionType = count.IsShort ? TransactionType.Sortie : TransactionType.Entrée,
            Amount = Math.Abs(count.Difference),
            AccountId = accountId,
            Reference = await _sequences.NextAsync("REC", date.Year),
            Comment = string.IsNullOrWhiteSpace(note)
                ? $"Écart d'arrêté de caisse du {date:dd/MM/yyyy}"
                : $"Écart d'arrêté de caisse du {date:dd/MM/yyyy} — {note}",
            CompanyId = CurrentCompany.CompanyId,
        };

        // The movement is saved before PostAsync is called with its id, so posting runs as a
        // separate step after this save.
        await _cashiers.InsertAsync(receipt);
        await _unitOfWork.SaveChangesAsync();

        // On reprend le moteur d'écritures : l'arrêté s'impute comme un mouvement normal.
        await _posting.PostAsync(receipt.Id);
        return receipt.Id;
    }

    /// <summary>
    /// Compte l'espèce, calcule l'écart et l'archive — avec l'imputation de l'écart si
    /// besoin — pour que l'arrêté appartienne à la clôture et soumette à l'audit.
    /// </summary>
    public async Task<CashCountRecordDto> SaveCountAsync(DateTime date, decimal counted, string note = "")
    {
        // Both this count and the one inside RecordDifferenceAsync run before the balancing
        // movement exists, so the stored Expected is the pre-adjustment figure.
        var count = await CountAsync(date, counted);

        Guid? differenceId = count.IsExact
            ? null
            : await RecordDifferenceAsync(date, counted, note);

        // A null note is stored as empty. The difference movement has already been committed in
        // its own save before this record is inserted.
        var record = new CashCount
        {
            Id = Guid.NewGuid(),
            Date = date.Date,
            Expected = count.Expected,
            Counted = counted,
            Note = note ?? string.Empty,
            DifferenceCashierId = differenceId,
            CompanyId = CurrentCompany.CompanyId,
        };

        await _counts.InsertAsync(record);
        await _unitOfWork.SaveChangesAsync();

        return new CashCountRecordDto
        {
            Id = record.Id,
            Date = record.Date,
            Expected = record.Expected,
            Counted = record.Counted,
            Note = record.Note,
            DifferenceBooked = differenceId is not null,
        };
    }

    /// <summary>
    /// Rows with the same date are ordered by creation time, newest first, and take caps how many
    /// are returned.
    /// </summary>
    public async Task<List<CashCountRecordDto>> GetCountHistoryAsync(int take = 30)
    {
        return await _counts.GetAll().AsNoTracking()
            .OrderByDescending(c => c.Date)
            .ThenByDescending(c => c.CreationTime)
            .Take(take)
            .Select(c => new CashCountRecordDto
            {
                Id = c.Id,
                Date = c.Date,
                Expected = c.Expected,
                Counted = c.Counted,
                Note = c.Note ?? string.Empty,
                DifferenceBooked = c.DifferenceCashierId != null,
            })
            .ToListAsync();
    }
}
