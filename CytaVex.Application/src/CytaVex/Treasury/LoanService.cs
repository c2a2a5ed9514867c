/*
 * Keeps a register of loans and turns it into journal entries: a disbursement, one entry per
 * schedule row, and one per early repayment. The repayment schedule is never stored; ScheduleAsync
 * rebuilds it on every read from the loan's terms and its saved early repayments through
 * LoanAmortization.Compute. Whether something is posted is read back from journal entries that are
 * not reversed and whose reference starts with the loan's prefix, so the reference builders and
 * PostedReferencesAsync must stay in agreement. Loan terms are frozen once any such entry exists.
 * An early repayment is saved before its entry so that its Id can appear in the reference.
 */
using CytaVex.Accounting;
using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Treasury;

/// <summary>
/// Le registre des emprunts, et son passage en écritures.
/// </summary>
/// <remarks>
/// <para>
/// <b>Trois sortes d'écritures</b>, toutes sous le journal Opérations diverses, toutes tracées par
/// une clé de provenance <c>EMP:{emprunt}:…</c>. Le « déjà posté » lit cette clé, jamais un drapeau
/// stocké.
/// </para>
/// <para>
/// <b>Le décaissement</b> débite le compte bancaire du crédit, au nominal, à la date de mise à
/// disposition.
/// </para>
/// <para>
/// <b>L'échéance</b> débite le capital à la dette et les intérêts en charges, contre la banque. En
/// différé intercalaire, rien ne sort : les intérêts s'ajoutent à la dette.
/// </para>
/// <para>
/// <b>Le remboursement anticipé</b> ne vit pas dans le tableau d'échéances : on le saisit à part,
/// à n'importe quelle date après la mise à disposition. La dette baisse tout de suite, et le tableau,
/// recalculé à chaque lecture, en tient compte.
/// </para>
/// <para>
/// <b>Clôturé</b> à l'échéance de la dernière ligne : l'emprunt cesse d'apparaître dans les récurrents.
/// </para>
/// </remarks>
public class LoanService(
    IRepository<Loan, Guid> loans,
    IRepository<LoanEarlyRepayment, Guid> repayments,
    IRepository<BankAccount, Guid> bankAccounts,
    IRepository<Account, Guid> accounts,
    IRepository<JournalEntry, Guid> entries,
    IJournalAppService journal,
    IUnitOfWork unitOfWork,
    ICurrentUser currentUser,
    ICurrentCompany currentCompany)
    : AppServiceBase(currentUser, currentCompany), ILoanService
{
    /// <summary>Le compte des emprunts — Emprunts auprès des établissements de crédit.</summary>
    public const string LoanAccountCode = "164";

    /// <summary>Charges d'intérêts des emprunts.</summary>
    public const string InterestAccountCode = "661";

    /// <summary>Banques.</summary>
    public const string BankAccountCode = "512";

    /// <summary>
    /// Every reference starts with this prefix, then the loan Id and a colon; PostedReferencesAsync
    /// matches on exactly that string, so a reference built any other way would never count as
    /// posted.
    /// </summary>
    private const string ReferencePrefix = "EMP:";

    /// <summary>
    /// One disbursement reference per loan, ending in ":D", so PostDisbursementAsync posts it at
    /// most once while its entry stays unreversed.
    /// </summary>
    public static string DisbursementReference(Guid loanId) => $"{ReferencePrefix}{loanId}:D";

    /// <summary>
    /// Keyed by row number, e.g. row 3 gives "…:E3"; membership tests are exact HashSet matches, so
    /// "E1" never matches "E10". A row keeps its posted status by number even when the recomputed
    /// schedule changes its amounts.
    /// </summary>
    public static string InstalmentReference(Guid loanId, int number) => $"{ReferencePrefix}{loanId}:E{number}";

    /// <summary>
    /// Each early repayment has its own reference keyed by its Id, so several repayments on the
    /// same date never collide; 20 hex digits of it keep the reference within the 64 characters
    /// of an entry's reference.
    /// </summary>
    public static string RepaymentReference(Guid loanId, Guid repaymentId) =>
        $"{ReferencePrefix}{loanId}:RA:{repaymentId.ToString("N")[..20]}";


    // ----- Lecture -----

    public async Task<List<LoanDto>> GetAllAsync()
    {
        // Loans come out in start-date order; each DescribeAsync runs its own schedule, reference
        // and sum queries, so the work grows with the number of loans.
        var list = await loans.GetAll().AsNoTracking().OrderBy(l => l.StartDate).ToListAsync();
        var result = new List<LoanDto>();
        foreach (var loan in list) result.Add(await DescribeAsync(loan));
        return result;
    }

    public async Task<LoanDto?> GetAsync(Guid id)
    {
        // Returns null for an unknown id, whereas LoadAsync throws LoanNotFound.
        var loan = await loans.GetAll().AsNoTracking().FirstOrDefaultAsync(l => l.Id == id);
        return loan is null ? null : await DescribeAsync(loan);
    }

    /// <summary>
    /// Builds the read model by recomputing the schedule, reading the posted references and
    /// comparing both with today's date.
    /// </summary>
    private async Task<LoanDto> DescribeAsync(Loan loan)
    {
        var schedule = await ScheduleAsync(loan);
        var posted = await PostedReferencesAsync(loan.Id);
        var today = DateTime.Today;

        // La prochaine à passer n'est pas la prochaine à échoir : c'est la première non postée.
        var nextIndex = schedule.FindIndex(r => r.Total > 0 && !posted.Contains(InstalmentReference(loan.Id, r.Number)));
        // Null once every row with a positive total is posted; the DTO then shows no next date and
        // a next amount of 0. Rows with a zero total, such as capitalised-interest deferral rows,
        // are never "next".
        var next = nextIndex < 0 ? (LoanInstalment?)null : schedule[nextIndex];

        // Unlike the next and overdue figures, this keeps zero-total rows, so capitalised interest
        // of a posted deferral row counts in InterestPaid and InstalmentsPosted.
        var honoured = schedule.Where(r => posted.Contains(InstalmentReference(loan.Id, r.Number))).ToList();
        // The cast to decimal? lets a loan without early repayments give null, which becomes 0.
        var earlyTotal = await repayments.GetAll().AsNoTracking()
            .Where(r => r.LoanId == loan.Id).SumAsync(r => (decimal?)r.Amount) ?? 0;

        // HasPostings counts any reference under the prefix, including disbursement and early
        // repayments. Outstanding and OverdueInstalments use today, e.g. a row dated yesterday
        // with a positive total and no entry adds one overdue instalment.
        return new LoanDto
        {
            Id = loan.Id,
            Label = loan.Label,
            BankName = loan.BankName,
            BankAccountId = loan.BankAccountId,
            Principal = loan.Principal,
            AnnualRatePercent = loan.AnnualRatePercent,
            DurationMonths = loan.DurationMonths,
            DeferralMonths = loan.DeferralMonths,
            DeferralKind = loan.DeferralKind,
            StartDate = loan.StartDate,
            Guarantees = loan.Guarantees,
            Notes = loan.Notes,
            Status = loan.Status,
            EarlyRepaymentEffect = loan.EarlyRepaymentEffect,
            IsDisbursed = posted.Contains(DisbursementReference(loan.Id)),
            HasPostings = posted.Count > 0,
            NextInstalmentDate = next?.Date,
            NextInstalmentAmount = next?.Total ?? 0,
            Outstanding = LoanAmortization.OutstandingAt(schedule, loan.Principal, today),
            OverdueInstalments = schedule.Count(r => r.Total > 0 && r.Date <= today
                                                     && !posted.Contains(InstalmentReference(loan.Id, r.Number))),
            PrincipalRepaid = honoured.Sum(r => r.Principal),
            InterestPaid = honoured.Sum(r => r.Interest),
            InstalmentsPosted = honoured.Count,
            InstalmentsCount = schedule.Count,
            TotalInterest = schedule.Sum(r => r.Interest),
            EarlyRepaymentsTotal = earlyTotal,
            LastInstalmentDate = schedule.Count == 0 ? null : schedule[^1].Date,
        };
    }

    /// <summary>
    /// Le tableau, anticipations comprises.
    /// </summary>
    private async Task<List<LoanInstalment>> ScheduleAsync(Loan loan)
    {
        // Early repayments are passed in date order as (date, amount) pairs, which is how each
        // read reflects repayments entered since the last one.
        var earlyRepayments = await repayments.GetAll().AsNoTracking()
            .Where(r => r.LoanId == loan.Id).OrderBy(r => r.Date)
            .Select(r => new { r.Date, r.Amount }).ToListAsync();

        // A loan with no chosen effect is computed as ReducedInstalment, the same default
        // SettleEarlyRepaymentEffectAsync fixes for repayments entered before a choice existed.
        return LoanAmortization.Compute(
            loan.Principal, loan.AnnualRatePercent, loan.DurationMonths,
            loan.DeferralMonths, loan.DeferralKind, loan.StartDate,
            earlyRepayments.Select(r => (r.Date, r.Amount)).ToList(),
            loan.EarlyRepaymentEffect ?? LoanEarlyRepaymentEffect.ReducedInstalment);
    }

    private async Task<HashSet<string>> PostedReferencesAsync(Guid loanId)
    {
        // The trailing colon keeps the match to this loan's references only.
        var prefix = $"{ReferencePrefix}{loanId}:";
        // Reversed entries are left out, so reversing an entry makes its disbursement, row or
        // repayment count as unposted again.
        var refs = await entries.GetAll().AsNoTracking()
            .Where(e => e.Reference != null && e.Reference.StartsWith(prefix) && !e.IsReversed)
            .Select(e => e.Reference!).ToListAsync();
        return refs.ToHashSet();
    }

    public async Task<List<LoanScheduleRowDto>> GetScheduleAsync(Guid id)
    {
        // Throws LoanNotFound for an unknown id; IsPosted is set row by row from the same
        // reference set DescribeAsync uses.
        var loan = await LoadAsync(id);
        var posted = await PostedReferencesAsync(id);
        return (await ScheduleAsync(loan)).Select(r => new LoanScheduleRowDto
        {
            Number = r.Number,
            Date = r.Date,
            OpeningBalance = r.OpeningBalance,
            Interest = r.Interest,
            Principal = r.Principal,
            Total = r.Total,
            ClosingBalance = r.ClosingBalance,
            IsDeferral = r.IsDeferral,
            IsPosted = posted.Contains(InstalmentReference(id, r.Number)),
        }).ToList();
    }

    /// <summary>
    /// An unknown loan id simply yields an empty list.
    /// </summary>
    public async Task<List<EarlyRepaymentDto>> GetEarlyRepaymentsAsync(Guid id) =>
        await repayments.GetAll().AsNoTracking().Where(r => r.LoanId == id).OrderBy(r => r.Date)
            .Select(r => new EarlyRepaymentDto { Id = r.Id, Date = r.Date, Amount = r.Amount })
            .ToListAsync();


    // ----- Écriture -----

    public async Task<LoanDto> SaveAsync(LoanDto input)
    {
        if (string.IsNullOrWhiteSpace(input.Label))
            throw new AppException("LoanNeedsLabel");
        if (input.Principal <= 0)
            throw new AppException("LoanNeedsPrincipal");
        if (input.DurationMonths < 1)
            throw new AppException("LoanNeedsDuration");
        // At least one month must remain after the deferral, e.g. a 12-month loan accepts 0 to 11
        // deferral months.
        if (input.DeferralMonths < 0 || input.DeferralMonths >= input.DurationMonths)
            throw new AppException("LoanDeferralTooLong");
        // The rate may be anywhere from 0 to 100 inclusive.
        if (input.AnnualRatePercent is < 0 or > 100)
            throw new AppException("LoanRateInvalid");

        // Guid.Empty means a new loan; a non-empty Id that matches no loan also falls through to a
        // new loan with a freshly generated Id.
        var existing = input.Id == Guid.Empty
            ? null
            : await loans.GetAll().FirstOrDefaultAsync(l => l.Id == input.Id);

        // Une écriture a été postée : on ne peut plus refaire le tableau sous ses pieds. Tout le
        // reste — libellé, compte bancaire, garanties — se corrige.
        if (existing is not null
            && (await PostedReferencesAsync(existing.Id)).Count > 0
            && (existing.Principal != input.Principal
                || existing.StartDate.Date != input.StartDate.Date
                || existing.AnnualRatePercent != input.AnnualRatePercent
                || existing.DurationMonths != input.DurationMonths
                || existing.DeferralMonths != input.DeferralMonths
                || existing.DeferralKind != input.DeferralKind))
        {
            // Raised when any entry exists and a schedule term changed; the start date is compared
            // by date only. Label, bank, bank account, guarantees, notes and status stay editable;
            // EarlyRepaymentEffect is not touched here at all.
            throw new AppException("LoanDisbursedTermsFrozen");
        }

        // A new loan belongs to the current company.
        var loan = existing ?? new Loan { Id = Guid.NewGuid(), CompanyId = CurrentCompany.CompanyId };
        loan.Label = input.Label.Trim();
        loan.BankName = string.IsNullOrWhiteSpace(input.BankName) ? null : input.BankName.Trim();
        loan.BankAccountId = input.BankAccountId;
        // Decimal rounding to two places goes to even at midpoints, e.g. 1000.005 becomes 1000.00
        // and 1000.015 becomes 1000.02.
        loan.Principal = Math.Round(input.Principal, 2);
        loan.AnnualRatePercent = input.AnnualRatePercent;
        loan.DurationMonths = input.DurationMonths;
        loan.DeferralMonths = input.DeferralMonths;
        loan.DeferralKind = input.DeferralKind;
        // The time of day is dropped so schedule dates and entry dates stay calendar dates.
        loan.StartDate = input.StartDate.Date;
        loan.Guarantees = string.IsNullOrWhiteSpace(input.Guarantees) ? null : input.Guarantees.Trim();
        loan.Notes = string.IsNullOrWhiteSpace(input.Notes) ? null : input.Notes.Trim();
        loan.Status = input.Status;

        if (existing is null) await loans.InsertAsync(loan);
        else await loans.UpdateAsync(loan);
        // The saved entity is then described afresh, so the returned DTO carries the recomputed
        // schedule figures.
        await unitOfWork.SaveChangesAsync();
        return await DescribeAsync(loan);
    }

    public async Task DeleteAsync(Guid id)
    {
        var loan = await loans.GetAll().FirstOrDefaultAsync(l => l.Id == id);
        // Deleting an unknown id does nothing.
        if (loan is null) return;

        // Any unreversed entry, even a lone early repayment, blocks deletion.
        if ((await PostedReferencesAsync(id)).Count > 0)
            throw new AppException("LoanHasPostings");

        // The loan's early repayments are removed with it and committed in the same
        // SaveChangesAsync call.
        var entries = await repayments.GetAll().Where(r => r.LoanId == id).ToListAsync();
        foreach (var e in entries) await repayments.DeleteAsync(e);
        await loans.DeleteAsync(loan);
        await unitOfWork.SaveChangesAsync();
    }


    // ----- Passage en écritures -----

    public async Task PostDisbursementAsync(Guid id)
    {
        var loan = await LoadAsync(id);
        var reference = DisbursementReference(id);
        var posted = await PostedReferencesAsync(id);
        // A disbursement already posted makes the call a no-op.
        if (posted.Contains(reference)) return;

        // A missing 164 account throws inside AccountIdAsync before any entry is created.
        var bank = await BankAccountIdAsync(loan);
        var debt = await AccountIdAsync(LoanAccountCode);

        // Dated at the loan's start date, debiting the bank and crediting account 164 for the
        // principal.
        await journal.CreateEntryAsync(new JournalEntry
        {
            Date = loan.StartDate,
            JournalCode = JournalCode.OperationsDiverses,
            Reference = reference,
            Description = $"Déblocage emprunt {loan.Label}"
                          + (loan.BankName is null ? "" : " — " + loan.BankName),
            Lines = new List<JournalLine>
            {
                new() { AccountId = bank, Debit = loan.Principal },
                new() { AccountId = debt, Credit = loan.Principal },
            },
        });
    }

    public async Task<LoanPostingRunDto> PostDueAsync(DateTime asOf, Guid? loanId = null)
    {
        var run = new LoanPostingRunDto();
        // Only Active loans are processed, optionally narrowed to one loan.
        var due = await loans.GetAll().AsNoTracking()
            .Where(l => l.Status == LoanStatus.Active && (loanId == null || l.Id == loanId)).ToListAsync();

        foreach (var loan in due)
        {
            var posted = await PostedReferencesAsync(loan.Id);
            var schedule = await ScheduleAsync(loan);

            // Every row dated on or before asOf is taken, past ones included; a row with neither a
            // total nor interest has nothing to post and is skipped.
            foreach (var instalment in schedule.Where(i => i.Date <= asOf.Date && (i.Total > 0 || i.Interest > 0)))
            {
                var reference = InstalmentReference(loan.Id, instalment.Number);
                // Rows already posted are only counted, which lets the run be repeated for the
                // same date.
                if (posted.Contains(reference)) { run.AlreadyDone++; continue; }

                await PostInstalmentAsync(loan, instalment, reference);
                run.Posted++;
                // TotalPaid adds nothing for capitalised-interest rows, whose Total is zero, while
                // TotalInterest still includes their interest.
                run.TotalPaid += instalment.Total;
                run.TotalInterest += instalment.Interest;
            }

            // L'emprunt est soldé quand la dernière échéance est passée.
            if (schedule.Count > 0 && schedule[^1].Date <= asOf.Date)
            {
                // The loan in hand was read without tracking, so it is fetched again to change its
                // status. By this point every row up to asOf has been posted above, and a Repaid
                // loan drops out of later runs and of GetUpcomingAsync.
                var entity = await loans.GetAll().FirstAsync(l => l.Id == loan.Id);
                if (entity.Status != LoanStatus.Repaid)
                {
                    entity.Status = LoanStatus.Repaid;
                    await unitOfWork.SaveChangesAsync();
                }
            }
        }

        return run;
    }

    private async Task PostInstalmentAsync(Loan loan, LoanInstalment instalment, string reference)
    {
        // Both accounts are looked up first, so a missing 164 or 661 throws before anything is
        // posted.
        var debt = await AccountIdAsync(LoanAccountCode);
        var interest = await AccountIdAsync(InterestAccountCode);

        var lines = new List<JournalLine>();
        // For a paying row the lines balance when Total equals Principal plus Interest, e.g. 800
        // debited to 164, 50 to 661 and 850 credited to the bank. Zero parts get no line.
        if (instalment.Total > 0)
        {
            var bank = await BankAccountIdAsync(loan);
            if (instalment.Principal > 0)
                lines.Add(new JournalLine { AccountId = debt, Debit = instalment.Principal });
            if (instalment.Interest > 0)
                lines.Add(new JournalLine { AccountId = interest, Debit = instalment.Interest });
            lines.Add(new JournalLine { AccountId = bank, Credit = instalment.Total });
        }
        else
        {
            // Différé intercalaire : pas de décaissement, les intérêts grossissent la dette.
            lines.Add(new JournalLine { AccountId = interest, Debit = instalment.Interest });
            // The bank account is not looked up on this path.
            lines.Add(new JournalLine { AccountId = debt, Credit = instalment.Interest });
        }

        // The denominator is DurationMonths, e.g. "Échéance 3/24", with " (différé)" appended for
        // deferral rows.
        await journal.CreateEntryAsync(new JournalEntry
        {
            Date = instalment.Date,
            JournalCode = JournalCode.OperationsDiverses,
            Reference = reference,
            Description = $"Échéance {instalment.Number}/{loan.DurationMonths} emprunt {loan.Label}"
                          + (instalment.IsDeferral ? " (différé)" : string.Empty),
            Lines = lines,
        });
    }


    // ----- Remboursement anticipé -----

    public async Task<List<LoanScheduleRowDto>> RepayEarlyAsync(
        Guid id, DateTime date, decimal amount, LoanEarlyRepaymentEffect? effect = null)
    {
        // Loaded with tracking, because SettleEarlyRepaymentEffectAsync may change and save the
        // loan's effect.
        var loan = await loans.GetAll().FirstOrDefaultAsync(l => l.Id == id)
                   ?? throw new AppException("LoanNotFound");

        if (amount <= 0)
            throw new AppException("LoanRepaymentInvalid");
        // The repayment must fall strictly after the start date, compared by date only.
        if (date.Date <= loan.StartDate.Date)
            throw new AppException("LoanRepaymentBeforeStart");

        // Le choix d'incidence est celui du contrat. La première anticipation le fixe ; une fois
        // posé, il ne changera plus.
        await SettleEarlyRepaymentEffectAsync(loan, effect);

        // The limit is the balance at that date with earlier repayments already applied. Since the
        // effect was settled just above, a rejected amount may still have fixed the loan's effect.
        var outstanding = LoanAmortization.OutstandingAt(await ScheduleAsync(loan), loan.Principal, date);
        if (amount > outstanding)
            throw new AppException("LoanRepaymentTooLarge");

        var repayment = new LoanEarlyRepayment
        {
            Id = Guid.NewGuid(),
            CompanyId = CurrentCompany.CompanyId,
            LoanId = id,
            Date = date.Date,
            Amount = Math.Round(amount, 2),
        };
        // The repayment is saved before its journal entry so that its Id exists for the reference.
        // If the posting then fails, the repayment is removed again so none stays without posting.
        await repayments.InsertAsync(repayment);
        // Committing here gives the repayment a saved Id before RepaymentReference uses it.
        await unitOfWork.SaveChangesAsync();

        try
        {
            var bank = await BankAccountIdAsync(loan);
            var debt = await AccountIdAsync(LoanAccountCode);
            await journal.CreateEntryAsync(new JournalEntry
            {
                Date = repayment.Date,
                JournalCode = JournalCode.OperationsDiverses,
                Reference = RepaymentReference(id, repayment.Id),
                Description = $"Remboursement anticipé emprunt {loan.Label}",
                Lines = new List<JournalLine>
                {
                    new() { AccountId = debt, Debit = repayment.Amount },
                    new() { AccountId = bank, Credit = repayment.Amount },
                },
            });
        }
        catch
        {
            // The repayment is removed and committed before the original exception is rethrown.
            await repayments.DeleteAsync(repayment);
            await unitOfWork.SaveChangesAsync();
            throw;
        }

        // Returns the schedule recomputed with the new repayment.
        return await GetScheduleAsync(id);
    }

    /// <summary>
    /// Le choix d'incidence est celui du <i>contrat</i>, pas celui de la ligne : la première
    /// anticipation le pose, les suivantes doivent l'accepter.
    /// </summary>
    private async Task SettleEarlyRepaymentEffectAsync(Loan loan, LoanEarlyRepaymentEffect? answer)
    {
        // Once set, the effect accepts the same answer or none; a different answer throws.
        if (loan.EarlyRepaymentEffect is { } current)
        {
            if (answer is { } given && given != current)
                throw new AppException("LoanEarlyRepaymentEffectSettled");
            return;
        }

        // Any earlier repayment forces ReducedInstalment and ignores the given answer.
        var hasPrevious = await repayments.GetAll().AsNoTracking().AnyAsync(r => r.LoanId == loan.Id);
        // Des anticipations déjà saisies sans choix valent réduction d'échéance ; sinon, la réponse
        // donnée est exigée.
        LoanEarlyRepaymentEffect? resolved = hasPrevious
            ? LoanEarlyRepaymentEffect.ReducedInstalment
            : answer;
        // A first repayment with no answer throws, leaving the loan unchanged.
        if (resolved is null)
            throw new AppException("LoanEarlyRepaymentEffectRequired");

        // The loan is tracked, so this save persists the chosen effect.
        loan.EarlyRepaymentEffect = resolved;
        await unitOfWork.SaveChangesAsync();
    }


    // ----- Anticipation des sorties -----

    public async Task<List<LoanForecastLineDto>> GetUpcomingAsync(DateTime until)
    {
        var lines = new List<LoanForecastLineDto>();
        // Only Active loans are forecast; Repaid loans and loans with other statuses are left out.
        var all = await loans.GetAll().AsNoTracking().Where(l => l.Status == LoanStatus.Active).ToListAsync();

        foreach (var loan in all)
        {
            var posted = await PostedReferencesAsync(loan.Id);
            var schedule = await ScheduleAsync(loan);
            // Unposted paying rows up to the given date are listed, overdue ones included;
            // deferral rows without a bank outflow are left out.
            lines.AddRange(schedule
                .Where(i => i.Total > 0 && i.Date <= until.Date
                            && !posted.Contains(InstalmentReference(loan.Id, i.Number)))
                .Select(i => new LoanForecastLineDto
                {
                    LoanId = loan.Id,
                    Label = $"Échéance {i.Number}/{loan.DurationMonths} — {loan.Label}",
                    BankName = loan.BankName ?? string.Empty,
                    Number = i.Number,
                    Date = i.Date,
                    Amount = i.Total,
                }));
        }

        // Lines from all loans are merged into a single date order.
        return lines.OrderBy(l => l.Date).ToList();
    }


    // ----- Outils internes -----

    private async Task<Loan> LoadAsync(Guid id) =>
        await loans.GetAll().AsNoTracking().FirstOrDefaultAsync(l => l.Id == id)
        ?? throw new AppException("LoanNotFound");

    /// <summary>
    /// A linked bank account that yields an accounting account id is used; with no link or no
    /// result, account 512 is used instead.
    /// </summary>
    private async Task<Guid> BankAccountIdAsync(Loan loan)
    {
        if (loan.BankAccountId is { } bankAccountId)
        {
            var accountId = await bankAccounts.GetAll().AsNoTracking()
                .Where(b => b.Id == bankAccountId)
                .Select(b => b.AccountingAccountId)
                .FirstOrDefaultAsync();
            if (accountId is { } id) return id;
        }
        return await AccountIdAsync(BankAccountCode);
    }

    private async Task<Guid> AccountIdAsync(string code)
    {
        // The cast to Guid? makes a missing code give null rather than an empty Guid, so the
        // exception can be raised.
        var account = await accounts.GetAll().AsNoTracking().Where(a => a.Code == code).Select(a => (Guid?)a.Id)
            .FirstOrDefaultAsync();
        if (account is null)
            throw new AppException("Le compte " + code + " est absent du plan comptable. Initialisez le plan par défaut.");
        return account.Value;
    }
}
