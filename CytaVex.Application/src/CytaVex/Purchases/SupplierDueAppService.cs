/*
 * Tracks what the company owes its suppliers as payment dues, and handles them from scheduling
 * through to accounting. Read methods use untracked queries and look up supplier names, order
 * numbers and allocation names in batches to build the row DTOs. A payment is saved first, then
 * passed to the validation service, whose outcome reports whether the execution callback ran. A
 * payment left pending approval is settled later by ApplyPaymentDecisionAsync. Execution posts a
 * cashier movement, raises the due's paid amount through Match and then moves the prorated VAT, in
 * that order. Cancellation undoes the same effects inside one transaction, and ad hoc dues get
 * their own journal entry before insertion.
 */
using CytaVex.Allocations;
using CytaVex.Accounting;
using CytaVex.Cashiers.Dtos;
using CytaVex.Cashiers;
using CytaVex.Carriers;
using CytaVex.Company;
using CytaVex.Domain;
using CytaVex.Formatting;
using CytaVex.Suppliers;
using CytaVex.Validations;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Purchases;

/// <inheritdoc />
public class SupplierDueAppService : AppServiceBase, ISupplierDueAppService
{
    // Les comptes du plan comptable
    private const string PayableCode = "40";
    /// <summary>
    /// Used instead of PayableCode as the cleared account when the due is of kind RetentionSalary.
    /// </summary>
    private const string RetentionCode = "4047";
    /// <summary>
    /// VAT waiting for payment; TransferPendingVatAsync credits it and debits VatDeductibleCode by
    /// the same amount.
    /// </summary>
    private const string VatPendingPurchaseCode = "44586";
    private const string VatDeductibleCode = "4456";
    /// <summary>
    /// Default expense account for an ad hoc due when the input gives no AccountId.
    /// </summary>
    private const string ExpenseCode = "60";

    private readonly IRepository<SupplierPaymentDue, Guid> _dues;
    private readonly IRepository<SupplierDuePayment, Guid> _payments;
    private readonly IRepository<Supplier, Guid> _suppliers;
    private readonly IRepository<PurchaseOrder, Guid> _orders;
    private readonly IRepository<WorkSituation, Guid> _situations;
    private readonly IJournalAppService _journal;
    private readonly IAllocationRegistry _allocations;
    private readonly IRepository<Account, Guid> _accounts;
    private readonly ICashierAppService _cashiers;
    private readonly ICashierNameAppService _cashierNames;
    private readonly IValidationService _validations;
    private readonly IUnitOfWork _unitOfWork;

    /// <summary>
    /// Formats amounts with French typography for the error messages shown to users.
    /// </summary>
    private static string Amount(decimal value) => CurrencyFormat.Current.Write(value, FrenchTypography.French);

    /// <summary>
    /// Shared by PayAsync and ExecutePaymentAsync, so both checks of the amount against the
    /// remaining balance produce the same text.
    /// </summary>
    private static string TooMuch(decimal amount, decimal remaining) =>
        $"Le règlement ({Amount(amount)}) dépasse le restant dû ({Amount(remaining)}).";

    public SupplierDueAppService(
        IRepository<SupplierPaymentDue, Guid> dues,
        IRepository<SupplierDuePayment, Guid> payments,
        IRepository<Supplier, Guid> suppliers,
        IRepository<PurchaseOrder, Guid> orders,
        IRepository<WorkSituation, Guid> situations,
        IJournalAppService journal,
        IAllocationRegistry allocations,
        IRepository<Account, Guid> accounts,
        ICashierAppService cashiers,
        ICashierNameAppService cashierNames,
        IValidationService validations,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany) : base(currentUser, currentCompany)
    {
        _dues = dues;
        _payments = payments;
        _suppliers = suppliers;
        _orders = orders;
        _situations = situations;
        _journal = journal;
        _allocations = allocations;
        _accounts = accounts;
        _cashiers = cashiers;
        _cashierNames = cashierNames;
        _validations = validations;
        _unitOfWork = unitOfWork;
    }

    /// <summary>
    /// Les échéances ouvertes (ou toutes, avec <paramref name="includeSettled"/>),
    /// par date d'échéance croissante. <paramref name="supplierId"/> pour la fiche
    /// fournisseur, <paramref name="purchaseOrderId"/> pour la fiche de la commande.
    /// </summary>
    public async Task<SupplierDueScheduleDto> GetScheduleAsync(
        Guid? supplierId = null, bool includeSettled = false,
        CarrierRef? carrier = null, Guid? purchaseOrderId = null)
    {
        // Filters are added one by one onto the same IQueryable, so only one SQL query runs for
        // the dues, at the ToListAsync call.
        var query = _dues.GetAll().AsNoTracking();
        if (supplierId.HasValue)
        {
            var sid = supplierId.Value;
            query = query.Where(d => d.SupplierId == sid);
        }
        if (purchaseOrderId.HasValue)
        {
            var poid = purchaseOrderId.Value;
            query = query.Where(d => d.PurchaseOrderId == poid);
        }
        if (!includeSettled)
        {
            query = query.Where(d => !d.IsSettled);
        }

        // Les échéances d'un porteur : celles de ses commandes, ou celles qui
        // le portent elles-mêmes.
        if (carrier is { } desk)
        {
            var (kind, id) = (desk.Kind, desk.Id);
            // This stays a query and is not materialised, so Contains below becomes a subquery in
            // the same SQL statement. A due matches if its order belongs to the carrier or if it
            // carries the carrier itself.
            var carrierOrders = _orders.GetAll().AsNoTracking()
                .Where(o => o.CarrierType == kind && o.CarrierId == id)
                .Select(o => o.Id);
            query = query.Where(d =>
                (d.PurchaseOrderId != null && carrierOrders.Contains(d.PurchaseOrderId.Value))
                || (d.CarrierType == kind && d.CarrierId == id));
        }

        // Ascending due date gives the schedule its order; every later lookup is built from this
        // list only.
        var dues = await query.OrderBy(d => d.DueDate).ToListAsync();

        // Supplier names are fetched in one query for all distinct suppliers. A missing supplier
        // later shows as an empty name instead of failing.
        var supplierIds = dues.Select(d => d.SupplierId).Distinct().ToList();
        var supplierNames = await _suppliers.GetAll().AsNoTracking()
            .Where(s => supplierIds.Contains(s.Id))
            .Select(s => new { s.Id, s.CompanyName })
            .ToDictionaryAsync(s => s.Id, s => s.CompanyName);

        var orderIds = dues.Where(d => d.PurchaseOrderId.HasValue)
            .Select(d => d.PurchaseOrderId!.Value).Distinct().ToList();
        var orders = await _orders.GetAll().AsNoTracking()
            .Where(o => orderIds.Contains(o.Id))
            .Select(o => new { o.Id, o.Number, o.AllocationType, o.AllocationId })
            .ToListAsync();
        // Allocation references of the orders are kept per order id, so rows linked to an order
        // take the order's allocation instead of their own.
        var orderAllocationRef = orders.ToDictionary(o => o.Id,
            o => AllocationRef.Of(o.AllocationType, o.AllocationId));
        var orderNumbers = orders.ToDictionary(o => o.Id, o => o.Number);

        // A single NamesAsync call resolves both the orders' and the free dues' allocations. Nulls
        // are dropped and duplicates removed before the call.
        var allocationNames = await _allocations.NamesAsync(
            orders.Select(o => AllocationRef.Of(o.AllocationType, o.AllocationId))
                .Concat(dues.Select(due => AllocationRef.Of(due.AllocationType, due.AllocationId)))
                .Where(allocation => allocation.HasValue)
                .Select(allocation => allocation!.Value)
                .Distinct()
                .ToList());
        var orderAllocation = orders.ToDictionary(o => o.Id,
            o => AllocationRef.Of(o.AllocationType, o.AllocationId) is { } allocation
                ? allocationNames.GetValueOrDefault(allocation) : null);

        // Local date without time, so all aging comparisons are day-based.
        var today = DateTime.Now.Date;

        // For a due linked to an order, the order's allocation is used even when it is null. The
        // due's own allocation is read only when there is no order.
        var rows = dues.Select(due => new SupplierDueRowDto
        {
            Id = due.Id,
            SupplierId = due.SupplierId,
            SupplierName = supplierNames.GetValueOrDefault(due.SupplierId) ?? string.Empty,
            OrderNumber = due.PurchaseOrderId is { } orderId
                ? orderNumbers.GetValueOrDefault(orderId)
                : null,
            Allocation = due.PurchaseOrderId is { } orderRef
                ? orderAllocationRef.GetValueOrDefault(orderRef)
                : AllocationRef.Of(due.AllocationType, due.AllocationId),
            AllocationName = due.PurchaseOrderId is { } oid
                ? orderAllocation.GetValueOrDefault(oid)
                : AllocationRef.Of(due.AllocationType, due.AllocationId) is { } allocation
                    ? allocationNames.GetValueOrDefault(allocation)
                    : null,
            Kind = due.Kind,
            Label = due.Label,
            DueDate = due.DueDate,
            Amount = due.Amount,
            PaidAmount = due.PaidAmount,
            Remaining = due.Remaining,
            Aging = due.IsSettled ? DueAging.Settled
                : due.DueDate.Date < today ? DueAging.Overdue
                : due.DueDate.Date <= today.Add(DueSoonWindow) ? DueAging.DueSoon
                : DueAging.Current,
            DaysLate = due.IsSettled ? 0 : Math.Max(0, (today - due.DueDate.Date).Days),
        }).ToList();

        // OpenTotal excludes settled rows, which appear only with includeSettled. OverdueTotal
        // sums the remaining amounts of Overdue rows only.
        return new SupplierDueScheduleDto
        {
            Dues = rows,
            OpenTotal = rows.Where(r => r.Aging != DueAging.Settled).Sum(r => r.Remaining),
            OverdueTotal = rows.Where(r => r.Aging == DueAging.Overdue).Sum(r => r.Remaining),
        };
    }

    /// <summary>
    /// Window for DueSoon, inclusive at both ends; read by both GetScheduleAsync and GetDueAsync.
    /// </summary>
    private static readonly TimeSpan DueSoonWindow = TimeSpan.FromDays(7);

    /// <summary>
    /// L'antériorité des dettes fournisseurs, sur le restant dû d'échéances.
    /// </summary>
    public async Task<List<SupplierAgedRowDto>> GetAgedBalanceAsync(DateTime? asOf = null)
    {
        // The reference date defaults to today and is truncated to the day, so buckets do not
        // depend on the time of the call.
        var reference = (asOf ?? DateTime.Now).Date;
        var dues = await _dues.GetAll().AsNoTracking().Where(d => !d.IsSettled).ToListAsync();
        var supplierIds = dues.Select(d => d.SupplierId).Distinct().ToList();
        var supplierNames = await _suppliers.GetAll().AsNoTracking()
            .Where(s => supplierIds.Contains(s.Id))
            .Select(s => new { s.Id, s.CompanyName })
            .ToDictionaryAsync(s => s.Id, s => s.CompanyName);

        // Rows are one per supplier over all open dues. Suppliers whose total is zero are dropped,
        // and the rest are sorted by the largest total first.
        return dues.GroupBy(d => d.SupplierId).Select(group =>
        {
            var row = new SupplierAgedRowDto
            {
                SupplierId = group.Key,
                SupplierName = supplierNames.GetValueOrDefault(group.Key) ?? string.Empty,
            };
            foreach (var due in group)
            {
                // Days past the due date; not-yet-due dues give a negative number. Example:
                // reference 31 March, due 15 February gives 44, which lands in Days60. 30 or less,
                // including not yet due, goes to Current; 31–60 to Days60; 61–90 to Days90; beyond
                // that to Older.
                var late = (reference - due.DueDate.Date).Days;
                if (late <= 30) { row.Current += due.Remaining; }
                else if (late <= 60) { row.Days60 += due.Remaining; }
                else if (late <= 90) { row.Days90 += due.Remaining; }
                else { row.Older += due.Remaining; }
            }
            return row;
        }).Where(row => row.Total != 0).OrderByDescending(row => row.Total).ToList();
    }

    /// <inheritdoc />
    public async Task<SupplierDueRowDto?> GetDueAsync(Guid id)
    {
        // Returns null instead of throwing, so callers can treat a missing due as absent.
        var due = await _dues.GetAll().AsNoTracking().FirstOrDefaultAsync(d => d.Id == id);
        if (due is null)
        {
            return null;
        }
        var supplierName = await _suppliers.GetAll().AsNoTracking()
            .Where(s => s.Id == due.SupplierId).Select(s => s.CompanyName).FirstOrDefaultAsync();
        string? orderNumber = null;
        AllocationRef? allocation = null;
        if (due.PurchaseOrderId is { } orderId)
        {
            var order = await _orders.GetAll().AsNoTracking()
                .Where(o => o.Id == orderId)
                .Select(o => new { o.Number, o.AllocationType, o.AllocationId })
                .FirstOrDefaultAsync();
            orderNumber = order?.Number;
            // If the order row is not found, both values are null and the due's own allocation is
            // tried next.
            allocation = AllocationRef.Of(order?.AllocationType, order?.AllocationId);
        }
        // Unlike the schedule rows, the due's own allocation is used here whenever the order gives
        // none.
        allocation ??= AllocationRef.Of(due.AllocationType, due.AllocationId);
        var allocationName = allocation is { } resolved
            ? (await _allocations.NamesAsync([resolved])).GetValueOrDefault(resolved)
            : null;
        var today = DateTime.Now.Date;
        return new SupplierDueRowDto
        {
            Id = due.Id,
            SupplierId = due.SupplierId,
            SupplierName = supplierName ?? string.Empty,
            PurchaseOrderId = due.PurchaseOrderId,
            OrderNumber = orderNumber,
            Allocation = allocation,
            AllocationName = allocationName,
            Kind = due.Kind,
            Label = due.Label,
            DueDate = due.DueDate,
            Amount = due.Amount,
            PaidAmount = due.PaidAmount,
            Remaining = due.Remaining,
            Aging = due.IsSettled ? DueAging.Settled
                : due.DueDate.Date < today ? DueAging.Overdue
                : due.DueDate.Date <= today.Add(DueSoonWindow) ? DueAging.DueSoon
                : DueAging.Current,
            DaysLate = due.IsSettled ? 0 : Math.Max(0, (today - due.DueDate.Date).Days),
        };
    }

    /// <summary>
    /// Checks happen in this order: the due must exist, then the amount must be positive and no
    /// more than the remaining balance. Non-cash methods must have a reference; cash payments can
    /// leave it blank, which is stored as null.
    /// </summary>
    public async Task<PayDueResultDto> PayAsync(PayDueDto input)
    {
        var due = await LoadDueAsync(input.DueId);
        if (input.Amount <= 0)
        {
            throw new AppException("Le montant du règlement doit être positif.");
        }
        if (input.Amount > due.Remaining)
        {
            throw new AppException(TooMuch(input.Amount, due.Remaining));
        }
        if (input.Method != CashierType.Cash && string.IsNullOrWhiteSpace(input.Reference))
        {
            throw new AppException("Un chèque ou un virement porte une référence.");
        }

        var payment = new SupplierDuePayment
        {
            Id = Guid.NewGuid(),
            SupplierPaymentDueId = due.Id,
            Amount = input.Amount,
            Date = input.Date,
            Method = input.Method,
            Reference = string.IsNullOrWhiteSpace(input.Reference) ? null : input.Reference.Trim(),
        };

        // The payment is saved before validation so its Id exists for the approval record and for
        // the callback. The due itself is not changed until ExecutePaymentAsync runs.
        await _payments.InsertAsync(payment);
        await _unitOfWork.SaveChangesAsync();

        var supplierName = await _suppliers.GetAll().AsNoTracking()
            .Where(s => s.Id == due.SupplierId).Select(s => s.CompanyName).FirstOrDefaultAsync();

        // The label combines the supplier name and the due label. ExecutePaymentAsync runs only if
        // the validation service calls the callback.
        var outcome = await _validations.SubmitOrExecuteAsync(
            ValidationActType.SupplierDuePayment, input.Amount,
            supplierName + " — " + due.Label,
            payment.Id, () => ExecutePaymentAsync(payment, due));

        return new PayDueResultDto { Executed = outcome.Executed, PaymentId = payment.Id };
    }

    /// <summary>
    /// La décision rendue sur un règlement en approbation : on décaisse, ou on
    /// le rejette — sa trace reste.
    /// </summary>
    public async Task ApplyPaymentDecisionAsync(Guid paymentId, bool approved)
    {
        // Loaded with tracking so the status change is saved. An unknown payment, or one that is
        // no longer pending, is ignored silently, so a repeated decision does nothing.
        var payment = await _payments.GetAll().FirstOrDefaultAsync(p => p.Id == paymentId);
        if (payment is null || payment.Status != SupplierPaymentStatus.PendingApproval)
        {
            return;
        }
        if (approved)
        {
            // The due is reloaded at decision time, so the remaining-balance check in
            // ExecutePaymentAsync sees any payments made in between.
            var due = await LoadDueAsync(payment.SupplierPaymentDueId);
            await ExecutePaymentAsync(payment, due);
        }
        else
        {
            payment.Status = SupplierPaymentStatus.Rejected;
            await _unitOfWork.SaveChangesAsync();
        }
    }

    /// <summary>
    /// Exécute un règlement approuvé (ou directement exécutable) : on décaisse
    /// — au compte 40, ou au compte de retenue de garantie si la dette est une
    /// retenue — puis on lettre l'échéance et on transfère la part de TVA due.
    /// </summary>
    private async Task ExecutePaymentAsync(SupplierDuePayment payment, SupplierPaymentDue due)
    {
        // Le contrôle est répété : entre la demande et l'approbation, un autre
        // règlement a pu réduire le restant dû.
        if (payment.Amount > due.Remaining)
        {
            throw new AppException(TooMuch(payment.Amount, due.Remaining));
        }

        // La retenue se paie au compte « retenue de garantie à rendre » : le
        // solde de fournisseur 40 ne connaît pas cette dette-là.
        var cleared = await AccountIdAsync(due.Kind == SupplierDueKind.RetentionSalary
            ? RetentionCode : PayableCode);

        // Le moyen voyage à sa caisse — espèces, chèque, ou virement.
        var cashier = await _cashiers.CreateAsync(new CreateCashierDto
        {
            CashierType = payment.Method,
            TransactionType = TransactionType.Pay,
            Date = payment.Date,
            Amount = payment.Amount,
            EntityType = CashierEntityType.Supplier,
            EntityId = due.SupplierId,
            Carrier = due.Carrier ?? await _orders.GetAll().AsNoTracking()
                .Where(o => o.Id == due.PurchaseOrderId).Select(o => o.Carrier).FirstOrDefaultAsync(),
            AccountId = cleared,
            Reference = payment.Reference,
            Comment = due.Label,
            CashierNameId = await _cashierNames.GetDefaultCashierName(),
        });

        payment.CashierId = cashier.Id;
        payment.Status = SupplierPaymentStatus.Executed;
        // Match runs before the VAT transfer because TransferPendingVatAsync reads IsSettled to
        // decide whether to move the full remainder.
        Match(due, payment.Amount);

        await TransferPendingVatAsync(due, payment);
        // One save persists the payment status, the due's paid amount and the VAT fields together,
        // after the cashier and journal calls have succeeded.
        await _unitOfWork.SaveChangesAsync();
    }

    /// <summary>
    /// La part de TVA de la dette devient déductible au règlement : 44586
    /// (à régulariser) vers 4456 (déductible), au prorata du règlement. Sur le
    /// règlement qui solde la dette, on transfère le reste : l'arrondi ne
    /// traîne jamais en compte.
    /// </summary>
    private async Task TransferPendingVatAsync(SupplierPaymentDue due, SupplierDuePayment payment)
    {
        var pending = await PendingVatOfAsync(due);
        // Transfer is what is still pending minus what earlier payments on this due already moved;
        // nothing to move ends here.
        var transfer = pending - due.VatTransferred;
        if (transfer <= 0)
        {
            return;
        }
        // Prorated by this payment's share of the due amount, rounded to cents. Example: pending
        // 200, due 1200, payment 300 gives 50. If 40 was already moved, min(50, 160) gives 50. A
        // zero-amount due moves the full remainder to avoid dividing by zero.
        var prorated = due.Amount == 0 ? transfer
            : Math.Round(pending * payment.Amount / due.Amount, 2, MidpointRounding.AwayFromZero);
        // On the settling payment, the whole remainder is moved, so rounding differences do not
        // stay in 44586.
        transfer = due.IsSettled ? transfer : Math.Min(prorated, transfer);
        if (transfer <= 0)
        {
            return;
        }

        var entry = await _journal.CreateEntryAsync(new JournalEntry
        {
            CompanyId = CurrentCompany.CompanyId,
            Date = payment.Date,
            JournalCode = JournalCode.OD,
            Description = "TVA déductible sur règlement — " + due.Label,
            Lines =
            [
                new JournalLine { AccountId = await AccountIdAsync(VatDeductibleCode), Debit = transfer },
                new JournalLine { AccountId = await AccountIdAsync(VatPendingPurchaseCode), Credit = transfer },
            ],
        });

        // The amount and the entry id are stored on the payment so CancelPaymentAsync can reverse
        // exactly this transfer.
        due.VatTransferred += transfer;
        payment.VatTransferred = transfer;
        payment.VatTransferEntryId = entry.Id;
    }

    /// <summary>
    /// La TVA d'une retenue encore à déduire : celle des situations payées de
    /// la commande, moins la TVA portée par les autres échéances de la commande
    /// et ce que les autres retenues ont déjà transféré. Les autres échéances
    /// portent leur propre TVA.
    /// </summary>
    private async Task<decimal> PendingVatOfAsync(SupplierPaymentDue due)
    {
        if (due.Kind != SupplierDueKind.RetentionSalary)
        {
            return due.PendingVat;
        }
        if (due.PurchaseOrderId is not { } orderId)
        {
            return 0m;
        }
        // Only validated work situations of the order count as VAT held. Example: held 1000, other
        // dues' pending VAT 900 and 40 already moved by other retentions leaves 60; the result is
        // never below zero.
        var held = await _situations.GetAll().AsNoTracking()
            .Where(s => s.PurchaseOrderId == orderId && s.Status == WorkSituationStatus.Validated)
            .SumAsync(s => s.VatAmount);
        var onNets = await _dues.GetAll().AsNoTracking()
            .Where(d => d.PurchaseOrderId == orderId && d.Kind != SupplierDueKind.RetentionSalary)
            .SumAsync(d => d.PendingVat);
        var alreadyTransferred = await _dues.GetAll().AsNoTracking()
            .Where(d => d.PurchaseOrderId == orderId && d.Id != due.Id
                && d.Kind == SupplierDueKind.RetentionSalary)
            .SumAsync(d => d.VatTransferred);
        return Math.Max(0m, held - onNets - alreadyTransferred);
    }

    /// <summary>
    /// Projects to a nullable Guid so a missing account gives null and the exception, instead of an
    /// empty Guid.
    /// </summary>
    private async Task<Guid> AccountIdAsync(string code) =>
        await _accounts.GetAll().AsNoTracking().Where(a => a.Code == code).Select(a => (Guid?)a.Id).FirstOrDefaultAsync()
        ?? throw new AppException($"Le plan comptable n'a pas le compte {code} — réamorcez le plan par défaut.");

    /// <summary>
    /// Le règlement ajuste la part déjà réglée — signé : une annulation passe
    /// un montant négatif — et le statut suit le bilan.
    /// </summary>
    private static void Match(SupplierPaymentDue due, decimal amount)
    {
        // The amount is signed: cancellation passes a negative value. IsSettled is recomputed from
        // Remaining after PaidAmount changes, so a cancelled payment can reopen a settled due.
        due.PaidAmount += amount;
        due.IsSettled = due.Remaining <= 0;
    }

    /// <summary>
    /// Annule un règlement exécuté : l'échéance retrouve son restant dû,
    /// l'écriture de TVA transférée est extournée et le mouvement de caisse
    /// supprimé. Le règlement reste dans l'historique, au statut annulé.
    /// </summary>
    public async Task CancelPaymentAsync(Guid paymentId)
    {
        // Loaded with tracking so the status and VAT changes are saved. Only an Executed payment
        // can be cancelled, so a payment cannot be cancelled twice.
        var payment = await _payments.GetAll().FirstOrDefaultAsync(p => p.Id == paymentId)
            ?? throw new AppException("Règlement introuvable.");
        if (payment.Status != SupplierPaymentStatus.Executed)
        {
            throw new AppException("Seul un règlement exécuté peut être annulé.");
        }

        var due = await LoadDueAsync(payment.SupplierPaymentDueId);
        // Everything from here until CommitAsync is inside one transaction. If the journal
        // reversal or the cashier deletion throws, the commit is never reached.
        await using var transaction = await _unitOfWork.BeginTransactionAsync();
        payment.Status = SupplierPaymentStatus.Cancelled;
        Match(due, -payment.Amount);
        // Reverses only the VAT this payment moved. The due's running VatTransferred goes down by
        // the same amount, so a later payment can transfer it again.
        if (payment.VatTransferred != 0m)
        {
            if (payment.VatTransferEntryId is { } entryId)
            {
                await _journal.ReverseEntryAsync(entryId, "Règlement annulé");
            }
            due.VatTransferred -= payment.VatTransferred;
            payment.VatTransferred = 0m;
            payment.VatTransferEntryId = null;
        }
        // Changes are saved before the cashier movement is deleted but inside the transaction, so
        // both succeed or neither is committed.
        await _unitOfWork.SaveChangesAsync();

        if (payment.CashierId is { } cashierId)
        {
            await _cashiers.DeleteAsync(cashierId);
        }
        await transaction.CommitAsync();
    }

    /// <summary>
    /// Crée une échéance libre et son écriture : la charge (et la TVA
    /// déductible s'il y a un taux) au débit, le compte 40 au crédit. Elle
    /// entre ensuite dans les circuits normaux de règlement.
    /// </summary>
    public async Task<SupplierDueRowDto> CreateAdHocAsync(CreateAdHocDueDto input)
    {
        if (input.Amount <= 0)
        {
            throw new AppException("Le montant de l'échéance doit être positif.");
        }
        if (string.IsNullOrWhiteSpace(input.Label))
        {
            throw new AppException("Une échéance libre porte un libellé — c'est sa seule pièce d'identité.");
        }
        // 0 and 100 are both accepted; 0 means no VAT line in the entry.
        if (input.VatRate is < 0 or > 100)
        {
            throw new AppException("Le taux de TVA doit être un pourcentage.");
        }
        if (!await _suppliers.GetAll().AsNoTracking().AnyAsync(s => s.Id == input.SupplierId))
        {
            throw new AppException("Fournisseur introuvable.");
        }

        var due = new SupplierPaymentDue
        {
            Id = Guid.NewGuid(), SupplierId = input.SupplierId,
            PurchaseOrderId = null, Kind = SupplierDueKind.AdHoc,
            Label = input.Label.Trim(), Amount = input.Amount, DueDate = input.DueDate.Date,
        };
        due.SetCarrier(input.EffectiveCarrier);
        // An allocation is applied only when there is an effective carrier and the allocation
        // belongs to it. With no carrier, the input allocation is not stored.
        if (input.Allocation is { } allocation)
        {
            var carrier = input.EffectiveCarrier;
            if (carrier is { } desk)
            {
                if (!await _allocations.BelongsToAsync(allocation, desk))
                {
                    throw new AppException("SupplierDueAllocationNotOfCarrier");
                }
                due.SetAllocation(allocation);
            }
        }

        // VAT is taken as the amount including tax minus the amount excluding tax, so the debit
        // lines add up to the credit exactly.
        var vat = input.VatRate == 0
            ? 0m
            : due.Amount - SituationInvoiceLines.ExclTaxOf(due.Amount, input.VatRate);
        var entry = await _journal.CreateEntryAsync(new JournalEntry
        {
            CompanyId = CurrentCompany.CompanyId,
            Date = DateTime.Now.Date,
            JournalCode = JournalCode.OD,
            Description = "Échéance — " + due.Label,
            Lines = BuildAdHocLines(due.Amount, vat,
                input.AccountId ?? await AccountIdAsync(ExpenseCode),
                await AccountIdAsync(PayableCode),
                vat == 0 ? Guid.Empty : await AccountIdAsync(VatDeductibleCode)),
        });
        // The entry is created before the due is inserted, so its id can be stored on the due in
        // the same save.
        due.JournalEntryId = entry.Id;
        await _dues.InsertAsync(due);
        await _unitOfWork.SaveChangesAsync();
        // Re-reads through GetDueAsync so the result has the same names and aging as the other
        // read paths. The due was just saved, so the result is not null.
        return (await GetDueAsync(due.Id))!;
    }

    /// <summary>
    /// Builds a balanced entry. Example: 1200 including tax with 200 VAT gives an expense debit of
    /// 1000, a VAT debit of 200 and a payable credit of 1200. With zero VAT there are only two
    /// lines.
    /// </summary>
    private static List<JournalLine> BuildAdHocLines(
        decimal amountInclTax, decimal vat, Guid expense, Guid payable, Guid deductible)
    {
        var lines = new List<JournalLine> { new() { AccountId = expense, Debit = amountInclTax - vat } };
        if (vat != 0)
        {
            lines.Add(new JournalLine { AccountId = deductible, Debit = vat });
        }
        lines.Add(new JournalLine { AccountId = payable, Credit = amountInclTax });
        return lines;
    }

    /// <summary>
    /// Returns null for an unknown payment, using the same nullable projection as AccountIdAsync.
    /// </summary>
    public async Task<Guid?> GetPaymentDueIdAsync(Guid paymentId) =>
        await _payments.GetAll().AsNoTracking().Where(p => p.Id == paymentId)
            .Select(p => (Guid?)p.SupplierPaymentDueId).FirstOrDefaultAsync();

    /// <summary>
    /// Returns every payment of the due, whatever its status, by payment date.
    /// </summary>
    public Task<List<SupplierDuePayment>> GetPaymentsAsync(Guid dueId) =>
        _payments.GetAll().AsNoTracking().Where(p => p.SupplierPaymentDueId == dueId)
            .OrderBy(p => p.Date).ToListAsync();

    /// <summary>
    /// Loaded with tracking, unlike the read methods, so changes to PaidAmount, IsSettled and
    /// VatTransferred are saved by SaveChangesAsync.
    /// </summary>
    private async Task<SupplierPaymentDue> LoadDueAsync(Guid id) =>
        await _dues.GetAll().FirstOrDefaultAsync(d => d.Id == id)
        ?? throw new AppException("Échéance introuvable.");
}
