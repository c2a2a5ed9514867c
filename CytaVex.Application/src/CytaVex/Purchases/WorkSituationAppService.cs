/*
 * Handles progress billings against a committed purchase order through the status flow Draft, then
 * PendingApproval when needed, then Validated. SaveDraftAsync checks a draft against the
 * situations already validated and prices it with Compute. ValidateAsync posts the situation at
 * once through MarkValidatedAsync. When the cumulative amount goes past the order's total
 * excluding tax, it instead hands the posting to the validation service, and
 * ApplyValidationDecisionAsync later either posts it or sends it back to Draft. MarkValidatedAsync
 * writes the journal entry and opens a due for the net. Final acceptance keeps one
 * retention-release due per order, sized from the retentions of validated situations.
 */
using CytaVex.Accounting;
using CytaVex.Domain;
using CytaVex.Validations;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Purchases;

/// <summary>
/// Situations de travaux d'une commande : chaque situation porte le cumul d'avancement ; son
/// montant est le cumul valorisé moins ce que les situations validées ont déjà facturé. La
/// validation passe l'écriture (charge, TVA à régulariser, fournisseur, retenue de garantie) et
/// ouvre l'échéance du net à payer. La réception définitive ouvre l'échéance de restitution de la
/// retenue, à la fin de la garantie.
/// </summary>
public class WorkSituationAppService : AppServiceBase, IWorkSituationAppService
{
    /// <summary>
    /// These chart-of-accounts codes are looked up by AccountIdAsync at posting time; if a code is
    /// missing from the chart, validation stops with an error before anything is saved.
    /// </summary>
    private const string ExpenseCode = "60";
    private const string PayableCode = "40";
    private const string RetentionCode = "4047";
    private const string VatPendingPurchaseCode = "44586";

    private readonly IRepository<WorkSituation, Guid> _situations;
    private readonly IRepository<PurchaseOrder, Guid> _orders;
    private readonly IRepository<SupplierPaymentDue, Guid> _dues;
    private readonly IRepository<Account, Guid> _accounts;
    private readonly IJournalAppService _journal;
    private readonly IValidationService _validations;
    private readonly IUnitOfWork _unitOfWork;

    public WorkSituationAppService(
        IRepository<WorkSituation, Guid> situations,
        IRepository<PurchaseOrder, Guid> orders,
        IRepository<SupplierPaymentDue, Guid> dues,
        IRepository<Account, Guid> accounts,
        IJournalAppService journal,
        IValidationService validations,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany) : base(currentUser, currentCompany)
    {
        _situations = situations;
        _orders = orders;
        _dues = dues;
        _accounts = accounts;
        _journal = journal;
        _validations = validations;
        _unitOfWork = unitOfWork;
    }

    public async Task<List<WorkSituationDto>> GetForOrderAsync(Guid purchaseOrderId)
    {
        // Rectificative situations share the number of the situation they correct, so date and
        // then creation time decide the order among situations with the same number.
        var rows = await _situations.GetAll().AsNoTracking()
            .Where(s => s.PurchaseOrderId == purchaseOrderId)
            .OrderBy(s => s.Number).ThenBy(s => s.Date).ThenBy(s => s.CreationTime)
            .ToListAsync();
        return rows.Select(Map).ToList();
    }

    /// <summary>
    /// Returns null when no situation has this id; the query selects the id as a nullable Guid so
    /// that "not found" can be told apart from an empty Guid.
    /// </summary>
    public async Task<Guid?> GetOrderIdAsync(Guid situationId) =>
        await _situations.GetAll().AsNoTracking().Where(s => s.Id == situationId)
            .Select(s => (Guid?)s.PurchaseOrderId).FirstOrDefaultAsync();

    public async Task<WorkSituationDto> SaveDraftAsync(SaveWorkSituationDto input)
    {
        var order = await LoadOrderAsync(input.PurchaseOrderId);
        // Situations can only be raised on an order that is committed.
        if (!order.IsCommitted)
            throw new AppException("SitOrderNotCommitted");
        // Both 0 and 100 are accepted; only values outside that range are refused.
        if (input.CumulativePercent is < 0 or > 100)
            throw new AppException("SitPercentOutOfRange");
        if (input.IsRectificative && string.IsNullOrWhiteSpace(input.Reason))
            throw new AppException("SitRectificativeNeedsReason");

        // A null or empty Guid means a new situation. An id that is not found raises an error
        // instead of creating a new situation.
        var situation = input.Id is { } id && id != Guid.Empty
            ? await _situations.GetAll().FirstOrDefaultAsync(s => s.Id == id) ?? throw new AppException("SitNotFound")
            : null;
        ConcurrencyArming.ArmFor(_situations, situation, input);
        // Only Draft situations can be edited, so situations that are pending approval or
        // validated are refused here.
        if (situation is { Status: not WorkSituationStatus.Draft })
            throw new AppException("SitNotDraft");

        // Only validated situations count as billed. Other drafts of the same order do not affect
        // the previous percentage, the numbering or the amount already valued.
        var validated = await ValidatedAsync(order.Id, situation?.Id);
        // Rectificatives are left out of this maximum. For example, with normal situations
        // validated at 30 % and 55 % and a rectificative at 50 %, a new normal situation must
        // still reach at least 55 %.
        var lastPercent = validated.Where(s => !s.IsRectificative).Select(s => s.CumulativePercent).DefaultIfEmpty(0m).Max();
        // A normal situation only moves the progress forward; a rectificative one may correct it
        // either way.
        if (!input.IsRectificative && input.CumulativePercent < lastPercent)
            throw new AppException("SitPercentBelowPrevious");
        // A rectificative must have at least one validated situation to correct.
        if (input.IsRectificative && validated.Count == 0)
            throw new AppException("SitNothingToRectify");

        var isNew = situation is null;
        situation ??= new WorkSituation
        {
            Id = Guid.NewGuid(),
            CompanyId = CurrentCompany.CompanyId,
            PurchaseOrderId = order.Id,
        };
        situation.Date = input.Date.Date;
        situation.CumulativePercent = input.CumulativePercent;
        situation.IsRectificative = input.IsRectificative;
        // The null-forgiving operator holds because a rectificative with a blank reason has
        // already been refused above.
        situation.Reason = input.IsRectificative ? input.Reason!.Trim() : null;
        // A rectificative shares the number of the situation it corrects; a normal one takes the
        // next number.
        var lastNumber = validated.Select(s => s.Number).DefaultIfEmpty(0).Max();
        // For example, with situations 1 and 2 validated, a normal situation gets number 3 and a
        // rectificative gets number 2; with none validated, a normal situation gets 1.
        situation.Number = input.IsRectificative ? lastNumber : lastNumber + 1;

        // The sum of validated Amounts telescopes to the last validated cumulative amount. For
        // example, on an order of 100,000 excluding tax with 30 % validated, a normal situation at
        // 55 % gets 25,000, and a rectificative at 50 % gets -5,000.
        Compute(situation, order, validated.Sum(s => s.Amount));

        if (isNew)
            await _situations.InsertAsync(situation);
        else
            await _situations.UpdateAsync(situation);
        await _unitOfWork.SaveChangesAsync();
        return Map(situation);
    }

    /// <summary>
    /// Cumul valorisé = HT de la commande × avancement ; montant = cumul − déjà valorisé ; TVA au
    /// taux moyen de la commande ; retenue selon la base de la commande ; net = montant + TVA −
    /// retenue.
    /// </summary>
    public static void Compute(WorkSituation situation, PurchaseOrder order, decimal alreadyValued)
    {
        var orderExclTax = order.TotalExclTax;
        // Rounded to cents, with halves rounded away from zero. For example, 123,456.78 × 33.3 % =
        // 41,111.107... becomes 41,111.11.
        situation.CumulativeAmount = Math.Round(orderExclTax * situation.CumulativePercent / 100m, 2, MidpointRounding.AwayFromZero);
        situation.Amount = situation.CumulativeAmount - alreadyValued;
        // The VAT uses the order's overall ratio of VAT to excluding-tax total. For example, with
        // 19,000 of VAT on 100,000, an amount of 25,000 carries 4,750 of VAT. An order with a zero
        // excluding-tax total gives zero VAT instead of dividing by zero.
        situation.VatAmount = orderExclTax == 0
            ? 0m
            : Math.Round(situation.Amount * order.TotalVat / orderExclTax, 2, MidpointRounding.AwayFromZero);
        // The order's RetentionOn receives the amount including tax and the VAT separately, and
        // computes the retention from them.
        situation.Retention = order.RetentionOn(situation.Amount + situation.VatAmount, situation.VatAmount);
        // The net is negative when the amount is negative, as for a rectificative that lowers the
        // progress; that changes both how the posting is signed and whether a due is opened.
        situation.NetPayable = situation.Amount + situation.VatAmount - situation.Retention;
    }

    public async Task<WorkSituationDto> ValidateAsync(Guid id)
    {
        var situation = await LoadAsync(id);
        if (situation.Status != WorkSituationStatus.Draft)
            throw new AppException("SitNotDraft");
        var order = await LoadOrderAsync(situation.PurchaseOrderId);

        // Billing beyond the order (over 100 %) needs the approver's word; within it the
        // situation is validated at once.
        var overrun = situation.CumulativeAmount - order.TotalExclTax;
        // The amount sent for approval is the excess of the cumulative valued amount over the
        // order's total excluding tax, not the amount of this situation alone.
        if (overrun > 0)
        {
            // MarkValidatedAsync is passed as a callback, so the posting, the due and the
            // Validated status happen only when the validation service runs that callback.
            var step = await _validations.SubmitOrExecuteAsync(ValidationActType.WorkSituationOverrun, overrun,
                $"{order.SupplierName} — {order.Number} — situation {situation.Number}", situation.Id,
                () => MarkValidatedAsync(situation, order));
            // When the callback has not run, the situation waits as PendingApproval. That status
            // blocks editing and a second validation until ApplyValidationDecisionAsync settles
            // it.
            if (!step.Executed)
            {
                situation.Status = WorkSituationStatus.PendingApproval;
                await _unitOfWork.SaveChangesAsync();
            }
        }
        else
        {
            await MarkValidatedAsync(situation, order);
        }
        return Map(situation);
    }

    public async Task ApplyValidationDecisionAsync(Guid id, bool approved)
    {
        // The situation is loaded tracked so that a status change is saved; a missing situation is
        // ignored rather than raising an error.
        var situation = await _situations.GetAll().FirstOrDefaultAsync(s => s.Id == id);
        // A decision for a situation no longer waiting has no effect.
        if (situation is null || situation.Status != WorkSituationStatus.PendingApproval) return;
        if (approved)
        {
            await MarkValidatedAsync(situation, await LoadOrderAsync(situation.PurchaseOrderId));
        }
        else
        {
            // A rejection puts the situation back into Draft, where it can be edited, validated
            // again or deleted.
            situation.Status = WorkSituationStatus.Draft;
            await _unitOfWork.SaveChangesAsync();
        }
    }

    public async Task DeleteDraftAsync(Guid id)
    {
        var situation = await LoadAsync(id);
        // Draft and PendingApproval situations can both be deleted; only Validated ones, which
        // have a posting and a due, are kept.
        if (situation.Status == WorkSituationStatus.Validated)
            throw new AppException("SitNotDraft");
        await _situations.DeleteAsync(situation);
        await _unitOfWork.SaveChangesAsync();
    }

    public async Task<int> RegisterFinalAcceptanceAsync(IReadOnlyCollection<Guid> purchaseOrderIds, DateTime finalAcceptanceDate,
        int? guaranteeMonths = null)
    {
        var released = 0;
        // Duplicate ids are handled once. Each order is saved on its own, so an error on one order
        // stops the loop, and the orders before it stay saved.
        foreach (var orderId in purchaseOrderIds.Distinct())
        {
            // The release due is checked before the single-order call because that call may create
            // it. The count then covers exactly the orders that gained a new release due: no due
            // before and a positive retained total.
            var hadRelease = await ReleaseDueAsync(orderId) != null;
            var summary = await RegisterFinalAcceptanceAsync(orderId, finalAcceptanceDate, guaranteeMonths);
            if (!hadRelease && summary.RetainedTotal > 0) released++;
        }
        return released;
    }

    public async Task<RetentionSummaryDto> RegisterFinalAcceptanceAsync(Guid purchaseOrderId, DateTime finalAcceptanceDate,
        int? guaranteeMonths = null)
    {
        var order = await LoadOrderAsync(purchaseOrderId);
        // Only the date part is stored, and the acceptance date is saved even when nothing is
        // retained and no due is created.
        order.FinalAcceptanceDate = finalAcceptanceDate.Date;
        // A null argument keeps the order's current guarantee period. Zero is allowed and places
        // the release on the acceptance date itself.
        if (guaranteeMonths is { } months)
        {
            if (months < 0) throw new AppException("SitGuaranteeMonthsNegative");
            order.GuaranteeMonths = months;
        }

        var retained = await RetainedAsync(order.Id);
        // DateTime.AddMonths clamps to the end of the month, so an acceptance on 31 January with
        // one month of guarantee gives a release on the last day of February.
        var releaseDate = order.FinalAcceptanceDate.Value.AddMonths(order.GuaranteeMonths);
        // The release due is loaded tracked, so the changes made below to its date and amount are
        // saved by the unit of work.
        var release = await ReleaseDueAsync(order.Id);
        // One release due per order: a second acceptance only moves its date, and never below
        // what is already paid back.
        if (release is null && retained > 0)
        {
            release = new SupplierPaymentDue
            {
                Id = Guid.NewGuid(),
                CompanyId = CurrentCompany.CompanyId,
                SupplierId = order.SupplierId,
                PurchaseOrderId = order.Id,
                Kind = SupplierDueKind.RetentionRelease,
                Label = $"Restitution retenue de garantie — {order.Number}",
                Amount = retained,
                DueDate = releaseDate,
            };
            if (order.Carrier is { } carrier) release.SetCarrier(carrier);
            release.SetAllocation(order.Allocation);
            await _dues.InsertAsync(release);
        }
        else if (release is not null)
        {
            release.DueDate = releaseDate;
            // For example, with 500 retained and 800 already paid back, the amount stays at 800.
            // If the retained total has fallen to zero, the amount becomes what was already paid.
            release.Amount = Math.Max(retained, release.PaidAmount);
            release.IsSettled = release.Remaining <= 0;
        }
        await _unitOfWork.SaveChangesAsync();
        return new RetentionSummaryDto { RetainedTotal = retained, FinalAcceptanceDate = order.FinalAcceptanceDate, ReleaseDueDate = releaseDate };
    }

    public async Task<RetentionSummaryDto> GetRetentionSummaryAsync(Guid purchaseOrderId)
    {
        // The order is read untracked and nothing is changed here. Without a final acceptance
        // date, the release date is null.
        var order = await _orders.GetAll().AsNoTracking().FirstOrDefaultAsync(o => o.Id == purchaseOrderId)
            ?? throw new AppException("PurchaseOrderNotFound");
        return new RetentionSummaryDto
        {
            RetainedTotal = await RetainedAsync(purchaseOrderId),
            FinalAcceptanceDate = order.FinalAcceptanceDate,
            ReleaseDueDate = order.FinalAcceptanceDate?.AddMonths(order.GuaranteeMonths),
        };
    }

    public async Task<List<HeldRetentionDto>> GetHeldRetentionsAsync()
    {
        // Retentions are summed per order in the database, over validated situations only.
        var retained = await _situations.GetAll().AsNoTracking()
            .Where(s => s.Status == WorkSituationStatus.Validated)
            .GroupBy(s => s.PurchaseOrderId)
            .Select(g => new { OrderId = g.Key, Retained = g.Sum(s => s.Retention) })
            .ToListAsync();
        // Only orders with a positive total are kept, so an order whose rectificatives bring its
        // retention to zero or below is not listed.
        var held = retained.Where(r => r.Retained > 0).ToList();
        if (held.Count == 0) return [];

        var ids = held.Select(r => r.OrderId).ToList();
        var orders = await _orders.GetAll().AsNoTracking().Where(o => ids.Contains(o.Id)).ToDictionaryAsync(o => o.Id);
        var releases = await _dues.GetAll().AsNoTracking()
            .Where(d => d.Kind == SupplierDueKind.RetentionRelease && d.PurchaseOrderId != null && ids.Contains(d.PurchaseOrderId.Value))
            .ToListAsync();

        // Orders that no longer load are skipped. Rows are sorted by release date, and orders
        // without a final acceptance are placed last through DateTime.MaxValue.
        return held.Where(r => orders.ContainsKey(r.OrderId)).Select(r =>
        {
            var order = orders[r.OrderId];
            // ReleasedAmount adds the paid amount of every release due found for the order, not
            // only the first one.
            var release = releases.Where(d => d.PurchaseOrderId == r.OrderId).ToList();
            return new HeldRetentionDto
            {
                PurchaseOrderId = order.Id,
                OrderNumber = order.Number ?? string.Empty,
                SupplierId = order.SupplierId,
                SupplierName = order.SupplierName ?? string.Empty,
                Carrier = order.Carrier,
                RetainedTotal = r.Retained,
                FinalAcceptanceDate = order.FinalAcceptanceDate,
                ReleaseDueDate = order.FinalAcceptanceDate?.AddMonths(order.GuaranteeMonths),
                HasReleaseDue = release.Count > 0,
                ReleasedAmount = release.Sum(d => d.PaidAmount),
            };
        }).OrderBy(row => row.ReleaseDueDate ?? DateTime.MaxValue).ToList();
    }

    /// <summary>
    /// Returns every due of the order, net dues and release dues alike, in due-date order, read
    /// untracked.
    /// </summary>
    public Task<List<SupplierPaymentDue>> GetDuesForOrderAsync(Guid purchaseOrderId) =>
        _dues.GetAll().AsNoTracking().Where(d => d.PurchaseOrderId == purchaseOrderId).OrderBy(d => d.DueDate).ToListAsync();

    /// <summary>
    /// Passe l'écriture de la situation — 60 charge et 44586 TVA à régulariser au débit, 40
    /// fournisseur (net) et 4047 retenue au crédit, sens inversés pour un montant négatif — puis
    /// ouvre l'échéance du net à payer avec sa part de TVA en attente.
    /// </summary>
    private async Task MarkValidatedAsync(WorkSituation situation, PurchaseOrder order)
    {
        // The four lines always balance, because the net plus the retention equals the amount plus
        // the VAT, and a negative value only swaps the side of its own line.
        var lines = new List<JournalLine>();
        async Task AddAsync(string code, decimal amount, bool debit)
        {
            // Zero amounts give no line, so a situation whose values are all zero creates no
            // journal entry.
            if (amount == 0) return;
            // A negative amount (rectificative) goes to the other side.
            var onDebit = debit == amount > 0;
            lines.Add(new JournalLine
            {
                AccountId = await AccountIdAsync(code),
                Debit = onDebit ? Math.Abs(amount) : 0m,
                Credit = onDebit ? 0m : Math.Abs(amount),
            });
        }
        await AddAsync(ExpenseCode, situation.Amount, true);
        await AddAsync(VatPendingPurchaseCode, situation.VatAmount, true);
        await AddAsync(PayableCode, situation.NetPayable, false);
        await AddAsync(RetentionCode, situation.Retention, false);

        // With no lines, no journal entry is created and JournalEntryId is left as it was.
        if (lines.Count > 0)
        {
            var entry = await _journal.CreateEntryAsync(new JournalEntry
            {
                CompanyId = CurrentCompany.CompanyId,
                Date = situation.Date,
                JournalCode = JournalCode.Purchases,
                Reference = "SIT:" + situation.Id,
                Description = $"Situation n° {situation.Number} — {order.Number} — {order.SupplierName}",
                Lines = lines,
            });
            situation.JournalEntryId = entry.Id;
        }

        // A due is opened only for a positive net, so a rectificative that reduces the billing
        // posts its entry but creates no due.
        if (situation.NetPayable > 0)
        {
            // PendingVat gives the net its share of the VAT. For example, with an amount of
            // 25,000, VAT of 4,750, gross of 29,750 and a retention of 1,487.50, the net is
            // 28,262.50, so the pending VAT is 4,750 × 0.95 = 4,512.50. A zero gross gives zero to
            // avoid dividing by zero.
            var gross = situation.Amount + situation.VatAmount;
            var due = new SupplierPaymentDue
            {
                Id = Guid.NewGuid(),
                CompanyId = CurrentCompany.CompanyId,
                SupplierId = order.SupplierId,
                PurchaseOrderId = order.Id,
                WorkSituationId = situation.Id,
                Kind = SupplierDueKind.SituationNet,
                Label = $"Situation n° {situation.Number} — {order.Number}",
                Amount = situation.NetPayable,
                DueDate = situation.Date,
                // The net carries its share of the VAT; the rest waits with the retention.
                PendingVat = gross == 0 ? 0m
                    : Math.Round(situation.VatAmount * situation.NetPayable / gross, 2, MidpointRounding.AwayFromZero),
                JournalEntryId = situation.JournalEntryId,
            };
            if (order.Carrier is { } carrier) due.SetCarrier(carrier);
            due.SetAllocation(order.Allocation);
            await _dues.InsertAsync(due);
        }

        // The status is set after the entry and the due, and everything is saved together here,
        // whether this method is called directly or through the validation service's callback.
        situation.Status = WorkSituationStatus.Validated;
        situation.ValidatedAt = DateTime.Now;
        await _unitOfWork.SaveChangesAsync();
    }

    /// <summary>
    /// The sum is taken as decimal? and falls back to 0m, so an order with no validated situation
    /// gives 0.
    /// </summary>
    private async Task<decimal> RetainedAsync(Guid orderId) =>
        await _situations.GetAll().AsNoTracking()
            .Where(s => s.PurchaseOrderId == orderId && s.Status == WorkSituationStatus.Validated)
            .SumAsync(s => (decimal?)s.Retention) ?? 0m;

    /// <summary>
    /// Loaded tracked, because RegisterFinalAcceptanceAsync changes this due and saves it.
    /// </summary>
    private Task<SupplierPaymentDue?> ReleaseDueAsync(Guid orderId) =>
        _dues.GetAll().FirstOrDefaultAsync(d => d.PurchaseOrderId == orderId && d.Kind == SupplierDueKind.RetentionRelease);

    /// <summary>
    /// The except id is the situation being saved, so it never counts as already validated.
    /// </summary>
    private async Task<List<WorkSituation>> ValidatedAsync(Guid orderId, Guid? except) =>
        await _situations.GetAll().AsNoTracking()
            .Where(s => s.PurchaseOrderId == orderId && s.Status == WorkSituationStatus.Validated && s.Id != except)
            .ToListAsync();

    private async Task<WorkSituation> LoadAsync(Guid id) =>
        await _situations.GetAll().FirstOrDefaultAsync(s => s.Id == id) ?? throw new AppException("SitNotFound");

    /// <summary>
    /// The order is loaded tracked and with its lines, so changes to it, such as the acceptance
    /// date and guarantee months, are saved by the unit of work.
    /// </summary>
    private async Task<PurchaseOrder> LoadOrderAsync(Guid id) =>
        await _orders.GetAll().Include(o => o.Lines).FirstOrDefaultAsync(o => o.Id == id)
        ?? throw new AppException("PurchaseOrderNotFound");

    /// <summary>
    /// The first account with this code is used. A chart of accounts without the code stops the
    /// posting with an error.
    /// </summary>
    private async Task<Guid> AccountIdAsync(string code) =>
        await _accounts.GetAll().AsNoTracking().Where(a => a.Code == code).Select(a => (Guid?)a.Id).FirstOrDefaultAsync()
        ?? throw new AppException($"Le plan comptable n'a pas le compte {code} — réamorcez le plan par défaut.");

    private static WorkSituationDto Map(WorkSituation s) => new()
    {
        Id = s.Id,
        PurchaseOrderId = s.PurchaseOrderId,
        Number = s.Number,
        Date = s.Date,
        CumulativePercent = s.CumulativePercent,
        IsRectificative = s.IsRectificative,
        Reason = s.Reason,
        CumulativeAmount = s.CumulativeAmount,
        Amount = s.Amount,
        VatAmount = s.VatAmount,
        Retention = s.Retention,
        NetPayable = s.NetPayable,
        Status = s.Status,
        ValidatedAt = s.ValidatedAt,
    };
}
