/*
 * Groups received cheques into bank deposits, lists the cheques still in hand and the deposits
 * waiting for credit, records the bank credit date and renders the French deposit slip.
 * CreateAsync checks the chosen cheque ids, creates a numbered deposit, marks each cheque pending
 * and links it to that deposit, and saves everything with one SaveChangesAsync call. The shared
 * InHand query feeds both cheque listings, and a cheque leaves it once its deposit link is set.
 * BuildSlipAsync reads the linked cheques back to build the slip, and OpenSlipAsync passes that
 * result to the output.
 */
using CytaVex.Company;
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Formatting;
using CytaVex.Infrastructure;
using CytaVex.Print.Documents;
using CytaVex.Treasury;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Cashiers;

public class ChequeDepositService(
    IRepository<ChequeDeposit, Guid> deposits,
    IRepository<Cashier, Guid> cashiers,
    IRepository<BankAccount, Guid> accounts,
    IDocumentRenderer renderer,
    IDocumentOutput output,
    INumberSequenceService numbers,
    IUnitOfWork unitOfWork,
    ICurrentUser currentUser,
    ICurrentCompany currentCompany) : AppServiceBase(currentUser, currentCompany), IChequeDepositService
{
    private readonly IRepository<ChequeDeposit, Guid> _deposits = deposits;
    private readonly IRepository<Cashier, Guid> _cashiers = cashiers;
    private readonly IRepository<BankAccount, Guid> _accounts = accounts;
    private readonly IDocumentRenderer _renderer = renderer;
    private readonly IDocumentOutput _output = output;
    private readonly INumberSequenceService _numbers = numbers;
    private readonly IUnitOfWork _unitOfWork = unitOfWork;

    public async Task<ChequeDepositDto> CreateAsync(CreateChequeDepositDto input)
    {
        // Both input checks run before any query, so an empty selection or a missing bank account
        // fails without touching the database.
        if (input.CashierIds.Count == 0)
        {
            throw new AppException("DepositNeedsCheques");
        }

        if (input.BankAccountId == null)
        {
            throw new AppException("DepositNeedsBank");
        }

        // Duplicates are removed so that the count check compares found rows with distinct ids:
        // [A, A, B] becomes [A, B], and if only A exists, 1 != 2 raises ChequeNotFound.
        var ids = input.CashierIds.Distinct().ToList();
        var cheques = await _cashiers.GetAll()
            .Where(cashier => ids.Contains(cashier.Id))
            .ToListAsync();

        if (cheques.Count != ids.Count)
        {
            throw new AppException("ChequeNotFound");
        }

        // A single cheque whose IsReceivedCheque is false rejects the whole deposit before
        // anything is inserted or changed.
        if (cheques.Any(cashier => !cashier.IsReceivedCheque))
        {
            throw new AppException("DepositTakesReceivedChequesOnly");
        }

        // A null company id becomes Guid.Empty, and the time of day is dropped from the date. A
        // null cheque amount counts as 0 in the total, so amounts 100, null and 50 give Total 150
        // with ChequeCount 3.
        var deposit = new ChequeDeposit
        {
            Id = Guid.NewGuid(),
            CompanyId = CurrentCompany.CompanyId ?? Guid.Empty,
            Number = await _numbers.NextAsync("REM"),
            Date = input.Date.Date,
            BankAccountId = input.BankAccountId,
            Total = cheques.Sum(cashier => cashier.Amount ?? 0),
            ChequeCount = cheques.Count,
        };
        await _deposits.InsertAsync(deposit);

        // These cheques were loaded with tracking, so the changes below are written by the single
        // SaveChangesAsync together with the inserted deposit.
        foreach (var cashier in cheques)
        {
            // Pending status plus the deposit link take the cheque out of InHand, so it no longer
            // appears in either listing.
            cashier.ChequeStatus = ChequeStatus.Pending;
            cashier.ChequeDepositId = deposit.Id;
        }

        await _unitOfWork.SaveChangesAsync();
        return Map(deposit);
    }

    public async Task<List<DepositableChequeDto>> GetDepositableAsync()
    {
        // Today is read once so that every DaysUntilDue in the list uses the same reference day.
        var today = DateTime.Today;
        var cheques = await InHand()
            .OrderBy(cashier => cashier.Date)
            .ToListAsync();

        return cheques.Select(cheque => MapDepositable(cheque, today)).ToList();
    }

    /// <summary>
    /// Incoming cheque entries that are still NotDeposited and linked to no deposit, read without
    /// tracking.
    /// </summary>
    private IQueryable<Cashier> InHand() => _cashiers.GetAll()
        .AsNoTracking()
        .Where(cashier =>
            cashier.CashierType == CashierType.Cheque
            && cashier.TransactionType == TransactionType.In
            && cashier.ChequeStatus == ChequeStatus.NotDeposited
            && cashier.ChequeDepositId == null);

    public async Task OpenSlipAsync(Guid depositId)
    {
        await _output.OpenAsync(await BuildSlipAsync(depositId));
    }

    public async Task<List<DepositableChequeDto>> GetToPresentAsync(DateTime? today = null)
    {
        // The time of day is stripped, and a caller may pass a fixed day instead of today.
        var day = (today ?? DateTime.Today).Date;

        // Cheques with no due date are sorted by their entry date.
        var cheques = await InHand()
            .OrderBy(cashier => cashier.ChequeDueDate ?? cashier.Date)
            .ToListAsync();

        // The presentability filter runs in memory on the loaded list, using the same day as the
        // mapping.
        return cheques
            .Where(cheque => ChequePresentation.IsPresentable(cheque.ChequeDueDate, day))
            .Select(cheque => MapDepositable(cheque, day))
            .ToList();
    }

    public async Task<List<ChequeDepositDto>> GetDepositsAsync(DateTime? today = null)
    {
        var deposits = await _deposits.GetAll()
            .AsNoTracking()
            .OrderByDescending(deposit => deposit.Date)
            .ToListAsync();

        if (deposits.Count == 0)
        {
            return [];
        }

        // Distinct account ids allow a single name lookup for all deposits.
        var accountIds = deposits
            .Where(deposit => deposit.BankAccountId != null)
            .Select(deposit => deposit.BankAccountId!.Value)
            .Distinct()
            .ToList();

        // The lookup query is skipped when no deposit has a bank account.
        var names = accountIds.Count == 0
            ? new Dictionary<Guid, string>()
            : await _accounts.GetAll()
                .AsNoTracking()
                .Where(account => accountIds.Contains(account.Id))
                .ToDictionaryAsync(account => account.Id, account => account.Label);

        var day = (today ?? DateTime.Today).Date;

        // Pending deposits come first, with the longest wait first, then each group is ordered by
        // date, newest first. A missing or unknown account gives an empty bank name.
        return deposits
            .Select(deposit =>
            {
                var dto = Map(deposit, deposit.BankAccountId is { } accountId
                    ? names.GetValueOrDefault(accountId) ?? string.Empty
                    : string.Empty);
                dto.WaitingDays = ChequeDepositWait.DaysWaiting(deposit.Date, deposit.CreditedAt, day);
                return dto;
            })
            .OrderBy(dto => dto.IsPending ? 0 : 1)
            .ThenByDescending(dto => dto.IsPending ? dto.WaitingDays : 0)
            .ThenByDescending(dto => dto.Date)
            .ToList();
    }

    /// <summary>Credits a pending deposit once it shows on the bank statement.</summary>
    public async Task RegisterCreditAsync(Guid depositId, DateTime creditedAt)
    {
        // The deposit is loaded with tracking because it is updated below.
        var deposit = await _deposits.GetAll()
            .FirstOrDefaultAsync(candidate => candidate.Id == depositId)
            ?? throw new AppException("DepositNotFound");
        // A deposit can be credited only once. Dates are compared without time: a deposit on the
        // 10th rejects a credit on the 9th and accepts one on the 10th.
        if (deposit.CreditedAt != null)
        {
            throw new AppException("DepositAlreadyCredited");
        }

        if (creditedAt.Date < deposit.Date.Date)
        {
            throw new AppException("CreditBeforeDeposit");
        }

        // Only the date part is stored.
        deposit.CreditedAt = creditedAt.Date;
        await _deposits.UpdateAsync(deposit);
        await _unitOfWork.SaveChangesAsync();
    }

    /// <summary>
    /// A null comment becomes empty and a null amount becomes 0. The due-date figures come from
    /// ChequePresentation, using the caller's day.
    /// </summary>
    private static DepositableChequeDto MapDepositable(Cashier cheque, DateTime today) => new()
    {
        Id = cheque.Id,
        Date = cheque.Date,
        Comment = cheque.Comment ?? string.Empty,
        Amount = cheque.Amount ?? 0,
        BankName = cheque.ChequeBankName,
        ChequeNumber = cheque.ChequeNumber,
        DueDate = cheque.ChequeDueDate,
        DaysUntilDue = ChequePresentation.DaysUntilDue(cheque.ChequeDueDate, today),
        IsOverdue = ChequePresentation.IsOverdue(cheque.ChequeDueDate, today),
    };

    /// <summary>
    /// The arrangement-of-funds handed to the bank.
    /// </summary>
    public async Task<DocumentResult> BuildSlipAsync(Guid depositId)
    {
        // The deposit is read without tracking because the slip only reads data.
        var deposit = await _deposits.GetAll()
            .AsNoTracking()
            .FirstOrDefaultAsync(candidate => candidate.Id == depositId)
            ?? throw new AppException("DepositNotFound");

        // Cheques are found through their deposit link, so the slip count reflects the current
        // links and not the stored ChequeCount.
        var cheques = await _cashiers.GetAll()
            .AsNoTracking()
            .Where(cashier => cashier.ChequeDepositId == depositId)
            .OrderBy(cashier => cashier.Date)
            .ToListAsync();

        // CountKey chooses the singular text only for exactly one cheque, so zero cheques use the
        // plural key.
        var model = new ChequeDepositSlip
        {
            Number = deposit.Number,
            BankName = await BankNameAsync(deposit.BankAccountId),
            Date = FrenchTypography.LongDate(deposit.Date),
            Cheques = cheques
                .Select(cheque => new DepositedCheque(
                    FrenchTypography.ShortDate(cheque.Date),
                    cheque.Comment,
                    Amount(cheque.Amount ?? 0)))
                .ToList(),
            CountKey = cheques.Count == 1 ? "cheque_count_one" : "cheque_count_many",
            Count = cheques.Count,
            Total = Amount(deposit.Total),
        };

        // The slip is rendered in French with the "cheque-deposit" template, and the output name
        // is built from the deposit number.
        return await _renderer.RenderAsync("cheque-deposit", model, Language.French, $"remise-{deposit.Number}");
    }

    /// <summary>
    /// A null id or an account that cannot be found gives an empty bank name.
    /// </summary>
    private async Task<string> BankNameAsync(Guid? bankAccountId) =>
        bankAccountId == null
            ? string.Empty
            : (await _accounts.GetAll()
                .AsNoTracking()
                .FirstOrDefaultAsync(account => account.Id == bankAccountId))?.Label ?? string.Empty;

    /// <summary>
    /// The bank name defaults to empty, so the DTO returned by CreateAsync carries no name.
    /// </summary>
    private static ChequeDepositDto Map(ChequeDeposit deposit, string bankName = "") => new()
    {
        Id = deposit.Id,
        Number = deposit.Number,
        Date = deposit.Date,
        BankAccountId = deposit.BankAccountId,
        BankName = bankName,
        CreditedAt = deposit.CreditedAt,
        Total = deposit.Total,
        ChequeCount = deposit.ChequeCount,
    };

    /// <summary>
    /// Amounts are written with the current currency format and French typography.
    /// </summary>
    private static string Amount(decimal value) => CurrencyFormat.Current.Write(value, FrenchTypography.French);
}
