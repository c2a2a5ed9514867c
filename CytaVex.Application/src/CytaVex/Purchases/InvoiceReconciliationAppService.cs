/*
 * Reconciles supplier purchase invoices against purchase orders and the validated work situations
 * recorded on them. GetPanelAsync measures how an invoice amount compares with what the order has
 * validated and already billed. IssueReconciledAsync then either posts the invoice at once or
 * routes it through the validation service, with LetterAndIssueAsync as the deferred action and
 * ApplyIssueDecisionAsync as the decision hook. Lettering spreads an invoice total over situations
 * in validation order, writing InvoiceSituationLink rows and raising each situation's
 * InvoicedByBillsAmount. Those links are the shared state read back by the panel, the
 * reconciled-situation list, the payable-due lookup and the restatement. The remaining methods
 * list purchase invoices by attachment, supplier, order or project, or mark an unattached one as
 * off-market.
 */
using System.Linq.Expressions;
using CytaVex.Accounting;
using CytaVex.Domain;
using CytaVex.Lists;
using CytaVex.Validations;
using Microsoft.EntityFrameworkCore;

using System.Linq;

namespace CytaVex.Purchases;

/// <summary>
/// Concilie une facture fournisseur contre son bon de commande.
/// </summary>
public class InvoiceReconciliationAppService : AppServiceBase,
    IInvoiceReconciliationAppService
{
    /// <summary>
    /// Account code compared by exact match in GetRestatementAsync; a situation entry that already
    /// posts to this account contributes no VAT to the restatement.
    /// </summary>
    private const string VatPendingPurchaseCode = "44586";
    private readonly IRepository<Invoice, Guid> _invoices;
    private readonly IRepository<WorkSituation, Guid> _situations;
    /// <summary>
    /// One row per invoice/situation pair with the amount lettered. These rows and the
    /// InvoicedByBillsAmount counters are raised together, so a link must not be inserted without
    /// the matching counter increase.
    /// </summary>
    private readonly IRepository<InvoiceSituationLink, Guid> _links;
    /// <summary>
    /// Read only by GetPayableDuesAsync.
    /// </summary>
    private readonly IRepository<SupplierPaymentDue, Guid> _dues;
    /// <summary>
    /// Used only as the panel's fallback when an order has no validated situations.
    /// </summary>
    private readonly IGoodsReceiptService _receipts;
    private readonly IRepository<PurchaseOrder, Guid> _orders;
    /// <summary>
    /// Read only by GetRestatementAsync, to load situation journal entries.
    /// </summary>
    private readonly IRepository<JournalEntry, Guid> _entries;
    private readonly IRepository<Account, Guid> _accounts;
    private readonly IInvoiceAppService _invoiceService;
    private readonly IValidationService _validations;
    private readonly IUnitOfWork _unitOfWork;

    /// <summary>
    /// Paging falls back to the date as the default key, sorted descending, with the invoice id
    /// breaking ties; the "Status" key sorts on whether the invoice is a draft, not on the status
    /// value itself.
    /// </summary>
    private static readonly SortKeyMap<Invoice> Order = SortKeyMap<Invoice>
        .KeyedBy("Date", i => i.Id)
        .DescendingByDefault()
        .Add("Supplier", i => i.ClientName)
        .Add("Date", i => i.Date)
        .Add("Status", i => i.Status == InvoiceStatus.Draft);

    /// <summary>
    /// currentUser and currentCompany are passed to AppServiceBase; the other dependencies are kept
    /// as fields.
    /// </summary>
    public InvoiceReconciliationAppService(
        IRepository<Invoice, Guid> invoices, IRepository<WorkSituation, Guid> situations,
        IRepository<InvoiceSituationLink, Guid> links, IRepository<SupplierPaymentDue, Guid> dues,
        IGoodsReceiptService receipts,
        IRepository<PurchaseOrder, Guid> orders, IRepository<JournalEntry, Guid> entries,
        IRepository<Account, Guid> accounts, IInvoiceAppService invoiceService,
        IValidationService validations, IUnitOfWork unitOfWork,
        ICurrentUser currentUser, ICurrentCompany currentCompany) : base(currentUser, currentCompany)
    {
        _invoices = invoices;
        _situations = situations;
        _links = links;
        _dues = dues;
        _receipts = receipts;
        _orders = orders;
        _entries = entries;
        _accounts = accounts;
        _invoiceService = invoiceService;
        _validations = validations;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// Throws when the order does not exist. invoiceId is optional; when given, that invoice's own
    /// links are taken out of the billed total, so an invoice being reissued is not counted against
    /// itself.
    /// </summary>
    public async Task<ReconciliationPanelDto> GetPanelAsync(Guid purchaseOrderId, decimal invoiceAmount, Guid? invoiceId = null)
    {
        var order = await _orders.GetAll().AsNoTracking()
            .Include(o => o.Lines)
            .FirstOrDefaultAsync(o => o.Id == purchaseOrderId)
            ?? throw new AppException("Bon de commande introuvable.");

        var situations = await ValidatedSituationsAsync(purchaseOrderId);
        var validatedTotal = situations.Sum(s => s.AmountInclTax);
        var ids = situations.Select(s => s.Id).ToList();
        // Example: situations carry 5000 of InvoicedByBillsAmount, and 2000 of that comes from
        // links of invoiceId, so alreadyBilled is 3000. With no situations the id list is empty
        // and the subtraction is 0.
        var alreadyBilled = situations.Sum(s => s.InvoicedByBillsAmount) - await _links.GetAll().AsNoTracking()
            .Where(link => link.InvoiceId == invoiceId && ids.Contains(link.WorkSituationId)).SumAsync(link => link.Amount);

        // Fallback for orders without validated situations: received goods value becomes the
        // validated total and the order's InvoicedTotal becomes the billed total. If nothing was
        // received, both stay at 0.
        if (situations.Count == 0)
        {
            var received = await _receipts.ReceivedValueInclTaxAsync(purchaseOrderId);
            if (received > 0)
            {
                validatedTotal = received;
                alreadyBilled = order.InvoicedTotal;
            }
        }

        var result = InvoiceReconciliation.Compute(
            order.TotalInclTax, validatedTotal, alreadyBilled, invoiceAmount,
            1m);

        // The DTO carries Compute's figures, except InvoiceAmount, which is the caller's value
        // passed through unchanged.
        return new ReconciliationPanelDto
        {
            OrderNumber = order.Number,
            OrderTotal = result.OrderTotal,
            ValidatedTotal = result.ValidatedTotal,
            AlreadyBilled = result.AlreadyBilled,
            Available = result.Available,
            InvoiceAmount = invoiceAmount,
            Gap = result.Gap,
            GapPercent = result.GapPercent,
            Level = result.Level
        };
    }

    /// <summary>
    /// Comptabilise une facture rattachée à un bon de commande : alignement
    /// automatique si l'écart est dans la tolérance, demande de validation
    /// au-delà — la validation la comptabilise ensuite.
    /// </summary>
    public async Task<IssueReconciledResultDto> IssueReconciledAsync(Guid invoiceId)
    {
        var invoice = await LoadInvoiceAsync(invoiceId);
        // Only drafts can go through this path. A posted invoice raises an error here, whereas
        // ApplyIssueDecisionAsync and LetterAndIssueAsync silently return.
        if (invoice.Status != InvoiceStatus.Draft)
            throw new AppException("Cette facture a déjà été comptabilisée.");

        // Sans bon de commande : pas d'écart à mesurer.
        if (invoice.PurchaseOrderId is not { } orderId)
        {
            await _invoiceService.IssueAsync(invoiceId);
            return new IssueReconciledResultDto { Executed = true };
        }

        // The invoice's own Id is passed so that links created when it was generated from
        // situations do not count as billed against it.
        var panel = await GetPanelAsync(orderId, invoice.TotalInclTax, invoice.Id);
        if (panel.Level == ReconciliationLevel.ApprovalRequired)
        {
            // Label example: SupplierReference null, Number "FA-12", order number "0042" gives
            // "FA-12 — BC 0042". The callback reloads the invoice by id, so it works whether it
            // runs now or after approval.
            var outcome = await _validations.SubmitOrExecuteAsync(ValidationActType.InvoiceVariance,
                panel.GapPercent,
                (invoice.SupplierReference ?? invoice.Number) + " — BC " + panel.OrderNumber,
                invoice.Id,
                () => LetterAndIssueAsync(invoice.Id));
            // Executed mirrors the validation service's outcome. The invoice is posted and
            // lettered only when the callback actually runs.
            return new IssueReconciledResultDto { Executed = outcome.Executed };
        }

        await LetterAndIssueAsync(invoice.Id);
        return new IssueReconciledResultDto { Executed = true };
    }

    /// <summary>
    /// Exécuteur de la validation « écart significatif » : à l'acceptation
    /// la facture est comptabilisée et rattachée aux situations, au refus
    /// elle reste en brouillon.
    /// </summary>
    public async Task ApplyIssueDecisionAsync(Guid invoiceId, bool approved)
    {
        var invoice = await _invoices.GetAll().AsNoTracking()
            .FirstOrDefaultAsync(i => i.Id == invoiceId);
        // A missing or non-draft invoice makes the decision a no-op, so a repeated decision does
        // not post twice. A refusal changes nothing and the invoice stays a draft.
        if (invoice == null || invoice.Status != InvoiceStatus.Draft) return;
        if (approved) await LetterAndIssueAsync(invoiceId);
    }

    /// <summary>
    /// Comptabilise la facture puis la rattache au BC (RG-3) : chaque
    /// situation reçoit le montant de facture le plus avancé possible.
    /// </summary>
    private async Task LetterAndIssueAsync(Guid invoiceId)
    {
        // The invoice is loaded with tracking. A non-draft invoice returns quietly because the
        // callback may run after the invoice was posted by another path.
        var invoice = await LoadInvoiceAsync(invoiceId);
        if (invoice.Status != InvoiceStatus.Draft) return;
        if (invoice.PurchaseOrderId is not { } orderId)
            throw new AppException("Cette facture n'est rattachée à aucun bon de commande.");
        // Posting happens before the link check, so a draft generated from situations, whose links
        // already exist, is still posted.
        await _invoiceService.IssueAsync(invoiceId);

        // Déjà lettrée : les liens existent — ne pas relettrer
        // (double compteur InvoicedByBillsAmount).
        var alreadyLinked = await _links.GetAll().AnyAsync(link => link.InvoiceId == invoice.Id);
        if (alreadyLinked) return;

        var remainder = invoice.TotalInclTax;
        // Tracked so the InvoicedByBillsAmount increments below are saved. Ordering by ValidatedAt
        // makes the oldest validated situation absorb the invoice first.
        var billable = await ValidatedSituationsAsync(orderId, tracked: true);
        foreach (var situation in billable)
        {
            if (remainder <= 0) break;
            // Example: invoice 1500, situations with 1000 and 800 remaining. The first takes 1000,
            // the second takes 500, and the loop stops with remainder 0.
            var take = Math.Min(remainder, situation.RemainingToBill);
            // Situations already fully billed are skipped. Any remainder left after the last
            // situation is not recorded in any link.
            if (take <= 0) continue;
            situation.InvoicedByBillsAmount += take;
            await _links.InsertAsync(new InvoiceSituationLink
            {
                Id = Guid.NewGuid(),
                InvoiceId = invoice.Id,
                WorkSituationId = situation.Id,
                Amount = take
            });
            remainder -= take;
        }

        // The counter increases and new links are saved together in a single call.
        await _unitOfWork.SaveChangesAsync();
    }

    public async Task<List<UnattachedInvoiceDto>> GetUnattachedAsync()
    {
        // Unpaged variant, newest first, with no caller-chosen sort.
        var rows = await Unattached().OrderByDescending(i => i.Date).ToListAsync();

        return rows.Select(MapUnattached).ToList();
    }

    /// <summary>Factures d'achat non rattachées, page par page.</summary>
    public async Task<PagedResultDto<UnattachedInvoiceDto>> GetUnattachedPagedAsync(PagedUnattachedRequestDto input)
    {
        var query = Unattached();
        // The total is counted on the filtered query before sorting and paging, so it reflects
        // every unattached invoice, not just the page.
        var total = await query.CountAsync();
        // Order.Apply picks the sort from the request, falling back to date descending with the id
        // as tiebreaker, before Skip/Take.
        var rows = await Order.Apply(query, input).Skip(input.SkipCount).Take(input.MaxResultCount).ToListAsync();
        return new PagedResultDto<UnattachedInvoiceDto>(total, rows.Select(MapUnattached).ToList());
    }

    /// <summary>
    /// Unattached means a purchase invoice that is not void, has no purchase order and has not been
    /// justified off-market. JustifyOffMarketAsync is what removes an invoice from this set. Lines
    /// are included because the total is summed from them.
    /// </summary>
    private IQueryable<Invoice> Unattached() =>
        _invoices.GetAll().AsNoTracking().Include(i => i.Lines)
            .Where(i => i.Direction == InvoiceDirection.Purchase && i.Status != InvoiceStatus.Void
                && i.PurchaseOrderId == null && !i.OffMarket);

    /// <summary>
    /// The total is the sum of line AmountInclTax, not a stored header field. Number falls back to
    /// SupplierReference when it is null or empty.
    /// </summary>
    private static UnattachedInvoiceDto MapUnattached(Invoice invoice) => new()
    {
        InvoiceId = invoice.Id,
        Number = string.IsNullOrEmpty(invoice.Number) ? invoice.SupplierReference : invoice.Number,
        SupplierName = invoice.ClientName,
        Date = invoice.Date,
        TotalInclTax = invoice.Lines.Sum(l => l.AmountInclTax),
        IsDraft = invoice.Status == InvoiceStatus.Draft
    };

    public async Task<List<UnattachedInvoiceDto>> GetInvoicesForSupplierAsync(Guid supplierId)
    {
        // Same filter and projection as the unattached list, but keyed on supplier and including
        // invoices attached to an order or marked off-market.
        var rows = await _invoices.GetAll().AsNoTracking()
            .Include(i => i.Lines)
            .Where(i => i.Direction == InvoiceDirection.Purchase && i.Status != InvoiceStatus.Void
                && i.SupplierId == supplierId)
            .OrderByDescending(i => i.Date)
            .ToListAsync();

        return rows.Select(i => new UnattachedInvoiceDto
        {
            InvoiceId = i.Id,
            Number = string.IsNullOrEmpty(i.Number) ? i.SupplierReference : i.Number,
            SupplierName = i.ClientName,
            Date = i.Date,
            TotalInclTax = i.Lines.Sum(l => l.AmountInclTax),
            IsDraft = i.Status == InvoiceStatus.Draft
        }).ToList();
    }

    public async Task<List<UnattachedInvoiceDto>> GetInvoicesForOrderAsync(Guid purchaseOrderId)
    {
        // Lists every non-void purchase invoice attached to this order, whatever its status,
        // newest first.
        var rows = await _invoices.GetAll().AsNoTracking()
            .Include(i => i.Lines)
            .Where(i => i.Direction == InvoiceDirection.Purchase && i.Status != InvoiceStatus.Void
                && i.PurchaseOrderId == purchaseOrderId)
            .OrderByDescending(i => i.Date)
            .ToListAsync();

        return rows.Select(i => new UnattachedInvoiceDto
        {
            InvoiceId = i.Id,
            Number = string.IsNullOrEmpty(i.Number) ? i.SupplierReference : i.Number,
            SupplierName = i.ClientName,
            Date = i.Date,
            TotalInclTax = i.Lines.Sum(l => l.AmountInclTax),
            IsDraft = i.Status == InvoiceStatus.Draft
        }).ToList();
    }

    public async Task<List<UnattachedInvoiceDto>> GetInvoicesForProjectAsync(Guid projectId)
    {
        // Not executed here; it is composed into the invoice query as a subquery, so the order ids
        // are never loaded separately.
        var projectOrders = _orders.GetAll().AsNoTracking()
            .Where(o => o.ProjectId == projectId)
            .Select(o => o.Id);

        var rows = await _invoices.GetAll().AsNoTracking()
            .Include(i => i.Lines)
            .Where(i => i.Direction == InvoiceDirection.Purchase && i.Status != InvoiceStatus.Void
                && i.PurchaseOrderId != null && projectOrders.Contains(i.PurchaseOrderId!.Value))
            .OrderByDescending(i => i.Date)
            .ToListAsync();

        return rows.Select(i => new UnattachedInvoiceDto
        {
            InvoiceId = i.Id,
            Number = string.IsNullOrEmpty(i.Number) ? i.SupplierReference : i.Number,
            SupplierName = i.ClientName,
            Date = i.Date,
            TotalInclTax = i.Lines.Sum(l => l.AmountInclTax),
            IsDraft = i.Status == InvoiceStatus.Draft
        }).ToList();
    }

    public async Task JustifyOffMarketAsync(Guid invoiceId, string reason)
    {
        // The reason is checked before any lookup. A blank or whitespace-only reason is rejected
        // and stored trimmed.
        if (string.IsNullOrWhiteSpace(reason))
            throw new AppException("Un achat hors marché doit porter un motif (RG-3).");
        // Tracked load so the flag changes below are saved. The checks restrict this to purchase
        // invoices with no purchase order.
        var invoice = await _invoices.GetAll().FirstOrDefaultAsync(i => i.Id == invoiceId)
            ?? throw new AppException("Facture introuvable.");
        if (invoice.Direction != InvoiceDirection.Purchase)
            throw new AppException("Seule une facture d'achat se justifie hors marché.");
        if (invoice.PurchaseOrderId != null)
            throw new AppException("Cette facture est rattachée à un bon de commande.");
        invoice.OffMarket = true;
        invoice.OffMarketReason = reason.Trim();
        await _unitOfWork.SaveChangesAsync();
    }

    public async Task<List<ReconciledSituationDto>> GetReconciledSituationsAsync(Guid invoiceId)
    {
        var links = await _links.GetAll().AsNoTracking()
            .Where(link => link.InvoiceId == invoiceId)
            .ToListAsync();

        // An invoice with no links returns an empty list without querying situations.
        if (links.Count == 0)
            return [];

        var situationIds = links.Select(link => link.WorkSituationId).Distinct().ToList();

        var situations = await _situations.GetAll().AsNoTracking()
            .Include(situation => situation.PurchaseOrder)
            .Where(situation => situationIds.Contains(situation.Id))
            .ToListAsync();

        // One row per link rather than per situation. When a linked situation is not found, its
        // fields fall back to empty or default values and only the ids and LinkedAmount are
        // meaningful.
        return links
            .Select(link =>
            {
                var situation = situations.FirstOrDefault(row => row.Id == link.WorkSituationId);
                return new ReconciledSituationDto
                {
                    SituationId = link.WorkSituationId,
                    PurchaseOrderId = situation?.PurchaseOrderId ?? Guid.Empty,
                    OrderNumber = situation?.PurchaseOrder?.Number,
                    Number = situation?.Number ?? 0,
                    Date = situation?.Date ?? default,
                    SituationAmount = situation?.AmountInclTax ?? 0m,
                    LinkedAmount = link.Amount,
                    Status = situation?.Status ?? default
                };
            })
            .OrderBy(row => row.OrderNumber).ThenBy(row => row.Number)
            .ToList();
    }

    /// <summary>
    /// Échéance fournisseur ouverte par facture, via les situations lettrées
    /// (liaison achat ↔ règlement) : la plus ancienne
    /// échéance non soldée de la situation du premier lien de la facture.
    /// </summary>
    public async Task<IReadOnlyDictionary<Guid, Guid>> GetPayableDuesAsync(
        IReadOnlyList<Guid> invoiceIds)
    {
        // Returns at most one due per invoice; invoices with no open due are absent from the map
        // rather than mapped to an empty id.
        if (invoiceIds.Count == 0) return new Dictionary<Guid, Guid>();
        var links = await _links.GetAll().AsNoTracking()
            .Where(link => invoiceIds.Contains(link.InvoiceId))
            .Select(link => new { link.InvoiceId, link.WorkSituationId })
            .ToListAsync();
        if (links.Count == 0) return new Dictionary<Guid, Guid>();
        var situationIds = links.Select(link => link.WorkSituationId).Distinct().ToList();
        // Unsettled dues of the linked situations, ordered by DueDate in the query.
        var dues = await _dues.GetAll().AsNoTracking()
            .Where(due => due.WorkSituationId != null
                && situationIds.Contains(due.WorkSituationId.Value) && !due.IsSettled)
            .OrderBy(due => due.DueDate)
            .Select(due => new { due.Id, SituationId = due.WorkSituationId!.Value,
                due.Amount, due.PaidAmount })
            .ToListAsync();
        // Dues with nothing left to pay are dropped. GroupBy keeps the DueDate order, so First is
        // the earliest open due of each situation.
        var dueBySituation = dues
            .Where(due => due.Amount - due.PaidAmount > 0m)
            .GroupBy(due => due.SituationId)
            .ToDictionary(group => group.Key, group => group.First().Id);
        // Une facture peut porter plusieurs situations: on s'en tient au
        // premier lien qui trouve une échéance.
        var result = new Dictionary<Guid, Guid>();
        // Example: an invoice linked to S1, which has no open due, then S2, whose dues D1 and D2
        // fall due in that order, maps to D1. Links are walked in the order the query returned
        // them, and a later link never overwrites an earlier match.
        foreach (var link in links)
            if (!result.ContainsKey(link.InvoiceId)
                && dueBySituation.TryGetValue(link.WorkSituationId, out var dueId))
                result[link.InvoiceId] = dueId;
        return result;
    }

    public Task<List<InvoiceSituationLink>> GetLinksAsync(Guid invoiceId)
        => _links.GetAll().AsNoTracking()
            .Where(l => l.InvoiceId == invoiceId).ToListAsync();

    /// <summary>
    /// Situations come back in ValidatedAt order, and those with nothing left to bill are left out.
    /// </summary>
    public async Task<List<BillableSituationDto>> GetBillableSituationsAsync(Guid purchaseOrderId) =>
        (await ValidatedSituationsAsync(purchaseOrderId))
            .Where(situation => situation.RemainingToBill > 0)
            .Select(situation => new BillableSituationDto
            {
                Id = situation.Id,
                Number = situation.Number,
                Date = situation.Date,
                Amount = situation.Amount,
                AlreadyBilled = situation.InvoicedByBillsAmount,
                RemainingToBill = situation.RemainingToBill,
                Retention = situation.Retention
            }).ToList();

    public async Task<Guid> GenerateInvoiceFromSituationsAsync(Guid purchaseOrderId)
    {
        var order = await _orders.GetAll().AsNoTracking()
            .Include(candidate => candidate.Lines)
            .FirstOrDefaultAsync(candidate => candidate.Id == purchaseOrderId)
            ?? throw new AppException("Bon de commande introuvable.");
        // Tracked, because their counters are raised below. Only situations with something left to
        // bill are used, and none left raises the NoSituationLeftToInvoice key.
        var situations = (await ValidatedSituationsAsync(purchaseOrderId, true))
            .Where(situation => situation.RemainingToBill > 0).ToList();
        if (situations.Count == 0)
            throw new AppException("NoSituationLeftToInvoice");

        // Lines are built from each situation's remaining amount and retention, spread over the
        // order's VAT rates and base amounts. Each line keeps its SituationId for the lettering
        // below.
        var lines = SituationInvoiceLines.Build(situations.Select(situation =>
                (situation.Id, situation.Number, situation.Date,
                 situation.RemainingToBill, situation.Retention)).ToList(),
            order.Lines.Select(line => (line.VatRate, line.AmountExclTax)).ToList());

        // Creates a draft only; it is posted later through IssueReconciledAsync. The date is
        // today's local date, and retention is described in the line text but not deducted from
        // the amounts.
        var draft = await _invoiceService.SaveDraftAsync(new SaveInvoiceDto
        {
            Direction = InvoiceDirection.Purchase,
            SupplierId = order.SupplierId,
            PurchaseOrderId = order.Id,
            Date = DateTime.Now.Date,
            Notes = "Générée depuis les situations validées du bon de commande "
                + order.Number + ". Retenue de garantie non déduite : elle est "
                + "retenue au règlement.",
            Lines = lines.Select(line => new InvoiceLineDto
            {
                Description = $"Situation n° {line.Number} du "
                              + CytaVex.Formatting.FrenchTypography.ShortDate(line.Date)
                              + (string.IsNullOrWhiteSpace(order.Subject) ? string.Empty : " — " + order.Subject)
                              + (line.Retention > 0
                                    ? $" (retenue de garantie {line.Retention.ToString("N2", CytaVex.Formatting.FrenchTypography.French)} retenue au règlement)"
                                    : string.Empty),
                Quantity = 1m,
                UnitPrice = line.UnitPriceExclTax,
                VatRate = line.VatRate
            }).ToList()
        });

        // Letters the draft at creation: each situation gains the summed AmountInclTax of its own
        // lines, so LetterAndIssueAsync later finds these links and does not letter again.
        foreach (var situation in situations)
        {
            var taken = lines.Where(line => line.SituationId == situation.Id).Sum(line => line.AmountInclTax);
            if (taken <= 0) continue;
            situation.InvoicedByBillsAmount += taken;
            await _links.InsertAsync(new InvoiceSituationLink
            {
                Id = Guid.NewGuid(),
                InvoiceId = draft.Id,
                WorkSituationId = situation.Id,
                Amount = taken
            });
        }
        // The draft was saved by the invoice service before this point; the links and counters are
        // persisted here.
        await _unitOfWork.SaveChangesAsync();
        return draft.Id;
    }

    /// <summary>
    /// Retraitement d'un bon de commande : charges passées en dépense par
    /// les factures lettrées à ses situations validées, et TVA des
    /// situations restée en charge — sans toucher aux compteurs de
    /// lettrage (InvoicedByBillsAmount).
    /// Une situation dont l'écriture mouvemente déjà le compte 44586 est exclue.
    /// </summary>
    public async Task<PurchaseRestatementDto> GetRestatementAsync(Guid purchaseOrderId)
    {
        // A missing order or an order without validated situations yields an empty result rather
        // than an error.
        var result = new PurchaseRestatementDto();
        var order = await _orders.GetAll().AsNoTracking()
            .Include(candidate => candidate.Lines)
            .FirstOrDefaultAsync(candidate => candidate.Id == purchaseOrderId);
        if (order is null) return result;

        var situations = await ValidatedSituationsAsync(purchaseOrderId);
        if (situations.Count == 0) return result;

        // Ids of every account whose code starts with "6"; only lines on these accounts count as
        // charged below.
        var expenses = await _accounts.GetAll().AsNoTracking()
            .Where(account => account.Code.StartsWith("6")).Select(account => account.Id)
            .ToListAsync();

        // Factures lettrées aux situations du bon de commande.
        var mine = situations.Select(situation => situation.Id).ToList();
        // Distinct, so an invoice lettered to several of the order's situations is counted once.
        var invoiceIds = await _links.GetAll().AsNoTracking()
            .Where(link => mine.Contains(link.WorkSituationId))
            .Select(link => link.InvoiceId).Distinct().ToListAsync();
        foreach (var invoiceId in invoiceIds)
        {
            var entries = await _invoiceService.GetJournalEntriesAsync(invoiceId);
            // Net debit minus credit on those accounts across all the invoice's entries. A zero
            // net leaves the invoice out of both the total and the references.
            var charged = entries
                .SelectMany(entry => entry.Lines)
                .Where(line => expenses.Contains(line.AccountId))
                .Sum(line => line.Debit - line.Credit);
            if (charged == 0) continue;
            result.DoubleChargedTotal += charged;
            result.References.AddRange(entries.Select(entry => entry.Reference));
        }

        // TVA des situations, ventilée selon les taux du bon de commande,
        // à partir de leurs écritures non extournées.
        var shares = SituationInvoiceLines.PostableRateShares(
            order.Lines.Select(line => (line.VatRate, line.AmountExclTax)).ToList());
        // Without postable rate shares no VAT can be split, so only the invoice part of the result
        // is returned.
        if (shares.Count == 0) return result;
        var entryIds = situations.Where(situation => situation.JournalEntryId is not null)
            .Select(situation => situation.JournalEntryId!.Value).ToList();
        // Reversed situation entries are excluded, so their situations are skipped by the loop
        // below.
        var wip = await _entries.GetAll().AsNoTracking().Include(entry => entry.Lines)
            .Where(entry => entryIds.Contains(entry.Id) && !entry.IsReversed).ToListAsync();
        // Null when no account has that code, in which case no situation is excluded on that
        // ground.
        var pendingAccount = await _accounts.GetAll().AsNoTracking()
            .Where(account => account.Code == VatPendingPurchaseCode).Select(account => (Guid?)account.Id)
            .FirstOrDefaultAsync();
        foreach (var situation in situations)
        {
            var baseEntry = wip.FirstOrDefault(entry => entry.Id == situation.JournalEntryId);
            if (baseEntry is null) continue;
            if (pendingAccount is { } held && baseEntry.Lines.Any(line => line.AccountId == held))
                continue;
            // The split runs on the absolute amount and the sign is applied afterwards, so a
            // negative situation of -1000 adds the negated VAT of a 1000 split.
            var vat = SituationInvoiceLines.Split(Math.Abs(situation.Amount), shares)
                .Sum(slice => slice.Vat) * Math.Sign(situation.Amount);
            if (vat == 0) continue;
            result.VatLockedInExpense += vat;
            result.References.Add(baseEntry.Reference);
        }
        return result;
    }

    /// <summary>
    /// Validated situations of one order, oldest ValidatedAt first. Callers that change the
    /// counters pass tracked: true; read-only callers get untracked rows.
    /// </summary>
    private async Task<List<WorkSituation>> ValidatedSituationsAsync(
        Guid orderId, bool tracked = false)
    {
        var query = _situations.GetAll();
        if (!tracked) query = query.AsNoTracking();
        return await query
            .Where(s => s.PurchaseOrderId == orderId && s.Status == WorkSituationStatus.Validated)
            .OrderBy(s => s.ValidatedAt)
            .ToListAsync();
    }

    /// <summary>
    /// Tracked, with lines, and raises "Facture introuvable." when the id is unknown.
    /// </summary>
    private async Task<Invoice> LoadInvoiceAsync(Guid id) =>
        await _invoices.GetAll().Include(i => i.Lines).FirstOrDefaultAsync(i => i.Id == id)
        ?? throw new AppException("Facture introuvable.");
}
