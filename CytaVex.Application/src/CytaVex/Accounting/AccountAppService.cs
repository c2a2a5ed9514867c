/*
 * Manages a company's chart of accounts on top of the generic CRUD base. Before listing, it adds
 * missing default accounts and corrects their old labels. On create and update it checks each
 * account against the class rules and code uniqueness. It also links cashier records to an account
 * and totals journal lines per account over a date range. Read-only checks use no-tracking
 * queries, while the write methods here (except deletion, which the base class handles) change
 * tracked entities and commit with one SaveChangesAsync at the end.
 */
using CytaVex.Domain;
using CytaVex.Accounting;
using CytaVex.Cashiers;
using CytaVex.Enums;
using CytaVex.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Accounting;

public class AccountAppService : CrudAppServiceBase<Account, Account, Guid>, IAccountAppService
{
    /// <summary>
    /// Natures admises pour un compte selon sa classe (premier chiffre du numéro).
    /// </summary>
    private static readonly Dictionary<char, (AccountType[] Allowed, string Family)> ClassRules = new()
    {
        ['1'] = ([AccountType.Equity, AccountType.Liability], "Capitaux"),
        ['2'] = ([AccountType.Asset], "Immobilisations"),
        ['3'] = ([AccountType.Asset], "Stocks"),
        ['4'] = ([AccountType.Asset, AccountType.Liability], "Comptes de tiers"),
        ['5'] = ([AccountType.Asset], "Comptes financiers"),
        ['6'] = ([AccountType.Expense], "Charges"),
        ['7'] = ([AccountType.Income], "Produits")
    };

    /// <summary>
    /// Holds the records whose AccountId AssignAccountToTransactionsAsync rewrites.
    /// </summary>
    private readonly IRepository<Cashier, Guid> _cashierRepository;
    /// <summary>
    /// Source of the journal entries and lines that GetJournalBalancesAsync totals per account.
    /// </summary>
    private readonly IRepository<JournalEntry, Guid> _journalEntries;

    public AccountAppService(
        IRepository<Account, Guid> repository,
        IRepository<Cashier, Guid> cashierRepository,
        IRepository<JournalEntry, Guid> journalEntries,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany)
        : base(repository, unitOfWork, currentUser, currentCompany)
    {
        _cashierRepository = cashierRepository;
        _journalEntries = journalEntries;
    }

    /// <summary>
    /// Rattache les écritures choisies à un compte, en une fois.
    /// Les écritures déjà rattachées sont réaffectées à ce compte.
    /// </summary>
    public async Task AssignAccountToTransactionsAsync(Guid accountId, List<Guid> transactionIds)
    {
        // An empty list returns before any query, so no error is raised even when accountId does
        // not exist.
        if (transactionIds.Count == 0)
            return;

        // The account is only checked for existence, so a no-tracking AnyAsync avoids loading it.
        var accountExists = await Repository.GetAll()
            .AsNoTracking()
            .AnyAsync(a => a.Id == accountId);
        if (!accountExists)
            throw new InvalidOperationException($"Account {accountId} not found.");

        // Ids with no matching record are skipped without error, and a repeated id updates its
        // record once, because the list only feeds a Contains filter.
        var transactions = await _cashierRepository.GetAll()
            .Where(t => transactionIds.Contains(t.Id))
            .ToListAsync();
        foreach (var transaction in transactions)
        {
            transaction.AccountId = accountId;
            await _cashierRepository.UpdateAsync(transaction);
        }

        // All reassignments are committed together in this single call after the loop.
        await UnitOfWork.SaveChangesAsync();
    }

    /// <summary>
    /// Retourne le plan de comptes de la société, initialisé si besoin.
    /// </summary>
    public async Task<List<Account>> GetChartAsync()
    {
        // Seeding first means a read can insert any default codes the company lacks.
        await SeedDefaultChartAsync();

        // Codes are text and sort as strings, so "106" comes between "10" and "11".
        return await Repository.GetAll()
            .AsNoTracking()
            .OrderBy(a => a.Code)
            .ToListAsync();
    }

    /// <summary>
    /// Crée un compte, après contrôle de la cohérence code ↔ nature et de
    /// l'unicité du numéro.
    /// </summary>
    public async Task<Account> CreateAccountAsync(Account account)
    {
        // Both checks run before an Id is set or anything is inserted, so a rejected account
        // leaves the repository untouched.
        EnsureCodeMatchesType(account);
        await EnsureCodeIsFree(account.Code, null);

        // A caller-supplied Id is kept; only Guid.Empty is replaced with a new one.
        account.Id = account.Id == Guid.Empty ? Guid.NewGuid() : account.Id;
        var created = await Repository.InsertAsync(account);
        await UnitOfWork.SaveChangesAsync();

        return created;
    }

    /// <summary>
    /// Cohérence du numéro avec la nature, au premier chiffre : un 421 doit rester
    /// un compte de tiers.
    /// </summary>
    private static void EnsureCodeMatchesType(Account account)
    {
        // A null or blank code is rejected, and the class is read from the first character after
        // trimming.
        var code = account.Code?.Trim();
        if (string.IsNullOrEmpty(code))
            throw new AppException("Le numéro de compte est obligatoire.");

        // Example: "421" gives class '4', which allows Asset or Liability; a code starting with
        // '8', '9', '0' or a letter has no rule and is rejected.
        if (!ClassRules.TryGetValue(code[0], out var rule))
            throw new AppException($"Le numéro {code} ne commence pas par une classe du SCF (1 à 7).");

        // Example: "421" typed as Expense fails here, and the message lists the allowed types
        // joined by " ou ".
        if (!rule.Allowed.Contains(account.Type))
            throw new AppException(
                $"La classe {code[0]} ({rule.Family}) n'admet pas un compte de type {account.Type}. "
                + $"Attendu : {string.Join(" ou ", rule.Allowed)}.");
    }

    /// <summary>
    /// Modifie un compte, après les mêmes contrôles qu'à la création.
    /// </summary>
    public async Task UpdateAccountAsync(Account account)
    {
        // Excluding the account's own Id lets it keep its current code.
        EnsureCodeMatchesType(account);
        await EnsureCodeIsFree(account.Code, exceptId: account.Id);

        // Loaded with tracking because its fields are changed and saved below.
        var existing = await Repository.GetAll().FirstOrDefaultAsync(a => a.Id == account.Id);
        if (existing == null)
            throw new InvalidOperationException($"Account {account.Id} not found.");

        // Only these four fields are copied from the input; any other values it carries are
        // ignored.
        existing.Code = account.Code;
        existing.Name = account.Name;
        existing.Type = account.Type;
        existing.ParentId = account.ParentId;

        await Repository.UpdateAsync(existing);
        await UnitOfWork.SaveChangesAsync();
    }

    /// <summary>
    /// Supprime un compte.
    /// </summary>
    public async Task DeleteAccountAsync(Guid id)
    {
        await DeleteAsync(id);
    }

    /// <summary>
    /// Vérifie que le numéro n'est pas déjà pris par un autre compte.
    /// </summary>
    private async Task EnsureCodeIsFree(string code, Guid? exceptId)
    {
        // Codes are compared exactly as given; with exceptId null every account counts, otherwise
        // the account with that Id is left out.
        var taken = await Repository.GetAll()
            .AsNoTracking()
            .AnyAsync(a => a.Code == code && (exceptId == null || a.Id != exceptId));

        if (taken)
            throw new AlreadyExistsException();
    }

    /// <summary>
    /// Solde (crédit − débit) et nombre de mouvements par compte, sur les lignes
    /// des écritures du journal comprises dans la période.
    /// </summary>
    public async Task<Dictionary<Guid, AccountBalanceDto>> GetJournalBalancesAsync(DateTime? from = null, DateTime? to = null)
    {
        // The from bound starts at midnight of its date, and to covers its whole day because the
        // filter stops strictly before midnight of the next day, so a to value at 15:00 still
        // includes entries later that day.
        var balances = await _journalEntries.GetAll()
            .AsNoTracking()
            .Where(e => (from == null || e.Date >= from.Value.Date)
                     && (to == null || e.Date < to.Value.Date.AddDays(1)))
            .SelectMany(e => e.Lines)
            .GroupBy(l => l.AccountId)
            .Select(g => new
            {
                AccountId = g.Key,
                Balance = g.Sum(l => l.Credit - l.Debit),
                Movements = g.Count()
            })
            .ToListAsync();

        // Each account appears once because lines were grouped by AccountId, and accounts with no
        // lines in the period are absent rather than zero. Example: one line crediting 500 and one
        // debiting 200 give Balance 300 and Movements 2.
        return balances.ToDictionary(
            r => r.AccountId,
            r => new AccountBalanceDto { Balance = r.Balance, Movements = r.Movements });
    }

    /// <summary>
    /// Complète le plan de comptes de la société avec les comptes par défaut manquants.
    /// </summary>
    public async Task SeedDefaultChartAsync()
    {
        // Only codes are compared, so an existing account keeps its name and type even when they
        // differ from the defaults below.
        var existingCodes = await Repository.GetAll()
            .AsNoTracking()
            .Select(a => a.Code)
            .ToListAsync();

        var accounts = new[]
        {
            // Classe 1 — capitaux.
            ("10", "Capital", AccountType.Equity),
            ("106", "Réserves", AccountType.Equity),
            ("11", "Report à nouveau", AccountType.Equity),
            ("12", "Résultat de l'exercice", AccountType.Equity),
            ("16", "Emprunts", AccountType.Liability),
            ("164", "Emprunts auprès des établissements de crédit", AccountType.Liability),
            // Classe 2 — immobilisations (et leur amortissement).
            ("21", "Immobilisations corporelles", AccountType.Asset),
            ("281", "Amortissements des immobilisations", AccountType.Asset),
            // Classe 3 — stocks.
            ("37", "Stocks de biens", AccountType.Asset),
            ("40", "Fournisseurs", AccountType.Liability),
            ("4047", "Retenues de garantie", AccountType.Liability),
            ("41", "Clients", AccountType.Asset),
            ("44", "État, taxes", AccountType.Liability),
            ("4456", "TVA déductible", AccountType.Asset),
            ("4457", "TVA collectée", AccountType.Liability),
            ("4458", "TVA à payer", AccountType.Liability),
            ("44586", "TVA sur achats en attente de règlement", AccountType.Asset),
            ("447", "État — autres impôts et taxes", AccountType.Liability),
            ("467", "Propriétaires — comptes de gérance", AccountType.Liability),
            ("512", "Banque", AccountType.Asset),
            ("53", "Caisse", AccountType.Asset),
            // Classe 6 — charges.
            ("60", "Achats", AccountType.Expense),
            ("61", "Services extérieurs", AccountType.Expense),
            ("421", "Personnel — rémunérations dues", AccountType.Liability),
            ("64", "Charges de personnel", AccountType.Expense),
            ("658", "Autres charges de gestion courante", AccountType.Expense),
            ("661", "Charges d'intérêts", AccountType.Expense),
            ("462", "Créances sur cessions d'immobilisations", AccountType.Asset),
            ("652", "Moins-values sur sorties d'actifs", AccountType.Expense),
            ("681", "Dotations aux amortissements", AccountType.Expense),
            // Classe 7 — produits.
            ("70", "Ventes", AccountType.Income),
            ("706", "Honoraires de gérance", AccountType.Income),
            ("758", "Autres produits de gestion courante", AccountType.Income),
            ("752", "Plus-values sur sorties d'actifs", AccountType.Income),
            ("76", "Produits financiers", AccountType.Income),
        };

        var added = false;
        foreach (var (code, name, type) in accounts)
        {
            if (!existingCodes.Contains(code))
            {
                // New accounts get only an Id, code, name and type.
                await Repository.InsertAsync(new Account { Id = Guid.NewGuid(), Code = code, Name = name, Type = type });
                added = true;
            }
        }

        // The repair renames tracked entities, and the save below writes them.
        if (await RepairUnaccentedNamesAsync())
            added = true;

        // Nothing is saved when no default was missing and no stale label was found.
        if (added)
            await UnitOfWork.SaveChangesAsync();
    }

    /// <summary>
    /// Corrige les libellés non accentués posés par un ancien seed. Seul un libellé
    /// exactement égal à un <i>ancien</i> nom, pour le même numéro, est remplacé :
    /// un libellé modifié par l'utilisateur n'y est jamais soumis.
    /// </summary>
    private async Task<bool> RepairUnaccentedNamesAsync()
    {
        // Each tuple holds the code, the old unaccented label and the new label.
        var repairs = new[]
        {
            ("106", "Reserves", "Réserves"),
            ("11", "Report a nouveau", "Report à nouveau"),
            ("12", "Resultat de l'exercice", "Résultat de l'exercice"),
            ("44", "Etat, taxes", "État, taxes"),
            ("4456", "TVA deductible", "TVA déductible"),
            ("4457", "TVA collectee", "TVA collectée"),
            ("4458", "TVA a payer", "TVA à payer"),
            ("447", "Etat - autres impots et taxes", "État — autres impôts et taxes"),
            ("61", "Services exterieurs", "Services extérieurs"),
            ("421", "Personnel - remunerations dues", "Personnel — rémunérations dues"),
        };

        var oldNames = repairs.Select(r => r.Item2).ToList();
        // Loaded with tracking, so the renames below are persisted by the caller's
        // SaveChangesAsync; this method does not save.
        var stale = await Repository.GetAll().Where(a => oldNames.Contains(a.Name)).ToListAsync();
        if (stale.Count == 0)
            return false;

        foreach (var account in stale)
        {
            // Both the code and the old label must match. An account named "Reserves" under a code
            // other than "106" matches no tuple, so FirstOrDefault yields a default tuple whose
            // Item3 is null, and the name is left unchanged.
            var repair = repairs.FirstOrDefault(r => r.Item1 == account.Code && r.Item2 == account.Name);
            if (repair.Item3 != null)
                account.Name = repair.Item3;
        }
        // Returns true whenever a candidate was loaded, even if none was renamed, which makes the
        // caller save.
        return true;
    }
}
