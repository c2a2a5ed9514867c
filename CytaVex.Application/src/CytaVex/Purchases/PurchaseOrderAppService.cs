/*
 * Manages purchase orders through their lifecycle. A draft is saved and rewritten, then sent
 * through a validation step that either runs the send at once or leaves the order awaiting
 * approval. A sent order takes invoiced totals until it is settled, and an order can be cancelled
 * unless it is already cancelled or settled. Each mutating method loads the tracked order with its
 * lines through LoadAsync, changes it, saves through the shared unit of work and maps the result
 * with ToDtosAsync. ToDtosAsync fetches names, numbers and amendments in batches for a whole list
 * of orders, so the mapping of each order is done in memory.
 */
using CytaVex.Allocations;
using CytaVex.Carriers;
using CytaVex.Crm;
using CytaVex.Domain;
using CytaVex.Infrastructure;
using CytaVex.Lists;
using CytaVex.Projects;
using CytaVex.Suppliers;
using CytaVex.Validations;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Purchases;

/// <summary>
/// Le bon de commande — le document de base de chantier.
/// Le bon d'engagement est interne et figé à l'envoi — un avenant est un nouveau bon rattaché.
/// </summary>
public class PurchaseOrderAppService : AppServiceBase, IPurchaseOrderAppService
{
    private readonly IRepository<PurchaseOrder, Guid> _orders;
    private readonly IRepository<Project, Guid> _projects;
    private readonly ICarrierRegistry _carriers;
    private readonly IRepository<Supplier, Guid> _suppliers;
    private readonly INumberSequenceService _sequences;
    private readonly IValidationService _validations;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IFrameworkContractService _frameworks;
    private readonly IAllocationRegistry _allocations;

    /// <summary>
    /// Sort keys accepted by GetPagedAsync, descending unless the request says otherwise. "Date"
    /// uses SentAt and falls back to CreationTime, so orders without a send date sort by their
    /// creation time. The map is static and shared by every instance.
    /// </summary>
    private static readonly SortKeyMap<PurchaseOrder> Order =
        SortKeyMap<PurchaseOrder>.KeyedBy<Guid>("Date", order => order.Id)
            .DescendingByDefault()
            .Add("Date", order => order.SentAt ?? order.CreationTime)
            .Add("Number", order => order.Number)
            .Add("Subject", order => order.Subject)
            .Add("Supplier", order => order.SupplierName)
            .Add("Status", order => order.Status);

    public PurchaseOrderAppService(
        IRepository<PurchaseOrder, Guid> orders, IRepository<Project, Guid> projects,
        ICarrierRegistry carriers, IRepository<Supplier, Guid> suppliers,
        INumberSequenceService sequences, IValidationService validations,
        IUnitOfWork unitOfWork, IFrameworkContractService frameworks, IAllocationRegistry allocations,
        ICurrentUser currentUser, ICurrentCompany currentCompany) : base(currentUser, currentCompany)
    {
        _orders = orders;
        _projects = projects;
        _carriers = carriers;
        _suppliers = suppliers;
        _sequences = sequences;
        _validations = validations;
        _unitOfWork = unitOfWork;
        _frameworks = frameworks;
        _allocations = allocations;
    }

    /// <summary>
    /// Totaux engagés + facturés d'un fournisseur, tous dossiers confondus —
    /// lus par le portefeuille de la fiche fournisseur.
    /// </summary>
    public async Task<SupplierOrderTotalsDto> GetSupplierTotalsAsync(Guid supplierId)
    {
        // The status list leaves out drafts, orders awaiting approval and cancelled orders. Both
        // sums therefore cover only sent, partially invoiced and settled orders, and a supplier
        // with none of these gets zero for both.
        var orders = await _orders.GetAll().AsNoTracking().Include(order => order.Lines)
            .Where(order => order.SupplierId == supplierId
                && (order.Status == PurchaseOrderStatus.Sent || order.Status == PurchaseOrderStatus.PartiallyInvoiced
                    || order.Status == PurchaseOrderStatus.Settled))
            .ToListAsync();
        return new SupplierOrderTotalsDto
        {
            Committed = orders.Sum(order => order.TotalInclTax),
            Invoiced = orders.Sum(order => order.InvoicedTotal),
        };
    }

    /// <summary>Totaux engagés par fournisseur, un dossier engageur.</summary>
    public async Task<IReadOnlyList<CarrierSupplierTotalsDto>> GetCarrierSupplierTotalsAsync(CarrierRef carrier)
    {
        var orders = await _orders.GetAll().AsNoTracking().Include(order => order.Lines)
            .Where(PurchaseOrder.Committed).Where(order => order.CarrierType == carrier.Kind && order.CarrierId == carrier.Id)
            .ToListAsync();
        // Orders are grouped in memory by supplier. The name comes from the first order of each
        // group; MarkSentAsync stores it, and an empty string stands in when that order has none.
        return orders.GroupBy(order => order.SupplierId)
            .Select(group => new CarrierSupplierTotalsDto
            {
                SupplierId = group.Key,
                SupplierName = group.First().SupplierName ?? string.Empty,
                OrderCount = group.Count(),
                Committed = group.Sum(order => order.TotalInclTax),
                Invoiced = group.Sum(order => order.InvoicedTotal),
            })
            .ToList();
    }

    public async Task<PagedResultDto<PurchaseOrderDto>> GetPagedAsync(PagedPurchaseOrderRequestDto input)
    {
        var query = _orders.GetAll().AsNoTracking();
        // Each filter that is present narrows the query with AND. The value is copied into a local
        // first, so the query expression captures a plain value rather than the nullable input
        // property.
        if (input.Status is not null)
        {
            var status = input.Status.Value;
            query = query.Where(o => o.Status == status);
        }
        if (input.ProjectId is not null)
        {
            var projectId = input.ProjectId.Value;
            query = query.Where(o => o.ProjectId == projectId);
        }
        if (input.Carrier is not null)
        {
            // Le dossier engageur est partie intégrante de l'identité.
            var carrier = input.Carrier.Value;
            query = query.Where(o => o.CarrierType == carrier.Kind && o.CarrierId == carrier.Id);
        }
        if (input.SupplierId is not null)
        {
            var supplierId = input.SupplierId.Value;
            query = query.Where(o => o.SupplierId == supplierId);
        }

        // Recherche : numéro, objet, fournisseur.
        if (!string.IsNullOrWhiteSpace(input.Search))
        {
            // The search text is trimmed, and a match on number, subject or supplier name is
            // enough. Number and SupplierName are checked for null because MarkSentAsync fills
            // them and an order may not have them yet.
            var s = input.Search.Trim();
            query = query.Where(o => (o.Number != null && o.Number.Contains(s))
                || o.Subject.Contains(s) || (o.SupplierName != null && o.SupplierName.Contains(s)));
        }

        // The count is taken on the filtered query before sorting and paging, so the total covers
        // every matching order and not just the returned page.
        var total = await query.CountAsync();
        // Lines are loaded only for the page being returned, after sorting and before Skip/Take
        // are applied.
        var items = await Order.Apply(query.Include(o => o.Lines), input).Skip(input.SkipCount).Take(input.MaxResultCount).ToListAsync();
        return new PagedResultDto<PurchaseOrderDto>(total, await ToDtosAsync(items));
    }

    /// <summary>
    /// Wraps the single loaded order in a one-element list so the batch mapping in ToDtosAsync can
    /// be reused; LoadAsync throws if the id is unknown.
    /// </summary>
    public async Task<PurchaseOrderDto> GetAsync(Guid id) => (await ToDtosAsync([await LoadAsync(id)]))[0];

    /// <summary>RG-4, RG-5 : un brouillon est assoupli.</summary>
    public async Task<PurchaseOrderDto> SaveDraftAsync(CreatePurchaseOrderDto input)
    {
        // All checks on subject, supplier and amendment parent run before any order is loaded or
        // inserted, so a rejected call changes nothing.
        if (string.IsNullOrWhiteSpace(input.Subject))
            throw new AppException("L'objet du marché est obligatoire.");
        var supplier = await _suppliers.GetAll().AsNoTracking().FirstOrDefaultAsync(s => s.Id == input.SupplierId)
            ?? throw new AppException("Fournisseur introuvable (RG-1).");
        if (supplier.Status == SupplierStatus.Blacklisted)
            throw new AppException($"Le fournisseur « {supplier.CompanyName} » est sur liste noire — création refusée (RG-1).");
        // An amendment parent must exist and must be neither a draft nor cancelled. A parent that
        // is awaiting approval, sent, partially invoiced or settled is accepted.
        if (input.AmendmentOfId is { } parentId)
        {
            var parent = await _orders.GetAll().AsNoTracking().FirstOrDefaultAsync(o => o.Id == parentId)
                ?? throw new AppException("Bon de commande parent introuvable (avenant).");
            if (parent.Status == PurchaseOrderStatus.Draft || parent.Status == PurchaseOrderStatus.Cancelled)
                throw new AppException("Un avenant se rattache à un bon de commande envoyé (RG-3).");
        }

        PurchaseOrder order;
        // With an id, the existing tracked order is reused only while IsEditable holds. Its lines
        // are cleared so the lines in the input fully replace them instead of being appended.
        if (input.Id is { } id)
        {
            order = await LoadAsync(id);
            if (!order.IsEditable)
                throw new AppException("Un bon de commande envoyé n'est plus modifiable (RG-3) — créez un avenant.");
            order.Lines.Clear();
        }
        else
        {
            // A new order is inserted before its fields are filled in, and the single
            // SaveChangesAsync at the end persists the insert together with the field values and
            // lines.
            order = new PurchaseOrder { Id = Guid.NewGuid() };
            await _orders.InsertAsync(order);
        }

        // A carrier is mandatory. Its existence is checked only for kinds the registry knows, so a
        // carrier of any other kind is stored without that check.
        var carrier = input.EffectiveCarrier ?? throw new AppException($"{nameof(PurchaseOrder)}CarrierRequired");
        if (_carriers.Knows(carrier.Kind) && !await _carriers.ExistsAsync(carrier))
            throw new AppException($"{nameof(PurchaseOrder)}CarrierUnknown");
        order.SetCarrier(carrier);
        order.SupplierId = input.SupplierId;
        order.Subject = input.Subject.Trim();
        // The construction task is only overwritten when a non-empty id is given. For example,
        // editing a draft with Guid.Empty or no task keeps whatever task the order already had.
        if (input.ConstructionTaskId is { } taskId && taskId != Guid.Empty) order.ConstructionTaskId = taskId;
        // The allocation is checked against the carrier just set, so changing the carrier and the
        // allocation in the same call is validated as a pair.
        await ApplyAllocationAsync(input.Allocation, order, carrier);
        order.RetentionPercent = input.RetentionPercent;
        order.RetentionBasis = input.RetentionBasis;
        order.ExecutionDelay = input.ExecutionDelay;
        order.SettlementTolerance = input.SettlementTolerance;
        order.AmendmentOfId = input.AmendmentOfId;
        order.FrameworkContractId = input.FrameworkContractId;
        order.Notes = input.Notes;
        // Lines with a blank designation are dropped without error. A draft can therefore end up
        // with no lines; SendAsync rejects that later.
        foreach (var line in input.Lines.Where(l => !string.IsNullOrWhiteSpace(l.Designation)))
            order.Lines.Add(new PurchaseOrderLine
            {
                PurchaseOrderId = order.Id,
                Designation = line.Designation.Trim(),
                Quantity = line.Quantity,
                Unit = line.Unit,
                UnitPrice = line.UnitPrice,
                VatRate = line.VatRate,
            });

        await _unitOfWork.SaveChangesAsync();
        return (await ToDtosAsync([order]))[0];
    }

    /// <summary>
    /// Ventile le bon sur une prestation de l'enveloppe. Le poste transporte
    /// ventile la dépense — l'allocation est optionnelle (RG-1).
    /// </summary>
    private async Task ApplyAllocationAsync(AllocationRef? allocation, PurchaseOrder order, CarrierRef carrier)
    {
        // A null allocation clears any allocation the order already had rather than leaving it
        // untouched.
        if (allocation is not { } wanted)
        {
            order.SetAllocation(null);
            return;
        }
        // The allocation must belong to the given carrier, otherwise a keyed error is thrown and
        // the order's allocation is left unchanged.
        if (!await _allocations.BelongsToAsync(wanted, carrier))
            throw new AppException($"{nameof(PurchaseOrder)}AllocationNotOfCarrier");
        order.SetAllocation(wanted);
    }

    private async Task<List<PurchaseOrderDto>> ToDtosAsync(List<PurchaseOrder> orders)
    {
        // Carrier names are fetched once for the distinct carriers of all orders, and orders with
        // no carrier are skipped.
        var carrierRefs = orders.Select(order => order.Carrier).Where(carrier => carrier is not null).Distinct().Select(carrier => carrier!.Value).ToList();
        var carrierNames = await _carriers.NamesAsync(carrierRefs); // le dossier engageur
        // Supplier names are read from the supplier table only for orders with no stored
        // SupplierName, and the database is skipped when there are none.
        var supplierIds = orders.Where(o => o.SupplierName is null).Select(o => o.SupplierId).Distinct().ToList();
        var supplierNames = supplierIds.Count == 0 ? new Dictionary<Guid, string>()
            : await _suppliers.GetAll().AsNoTracking().Where(s => supplierIds.Contains(s.Id))
                .Select(s => new { s.Id, s.CompanyName }).ToDictionaryAsync(s => s.Id, s => s.CompanyName);
        // The ids of these orders drive the amendment query. Amendments in draft or awaiting
        // approval are included; only cancelled ones are excluded.
        var ids = orders.Select(o => o.Id).ToList();

        // Avenants non annulés rattachés à ces bons : le cumul réel les inclut.
        var amendments = await _orders.GetAll().AsNoTracking().Include(o => o.Lines)
            .Where(o => o.AmendmentOfId != null && ids.Contains(o.AmendmentOfId.Value)
                && o.Status != PurchaseOrderStatus.Cancelled)
            .ToListAsync();

        // Framework contracts are read through GetAllAsync(true) and filtered in memory, and only
        // when at least one order refers to a contract.
        var contractIds = orders.Where(o => o.FrameworkContractId != null).Select(o => o.FrameworkContractId!.Value).Distinct().ToList();
        var contractNumbers = contractIds.Count == 0 ? new Dictionary<Guid, string>()
            : (await _frameworks.GetAllAsync(true)).Where(c => contractIds.Contains(c.Id)).ToDictionary(c => c.Id, c => c.Number);
        var parentIds = orders.Where(o => o.AmendmentOfId != null).Select(o => o.AmendmentOfId!.Value).Distinct().ToList();
        // Parent numbers are nullable because a parent may not have been numbered yet;
        // MarkSentAsync is what assigns numbers.
        var parentNumbers = parentIds.Count == 0 ? new Dictionary<Guid, string?>()
            : await _orders.GetAll().AsNoTracking().Where(o => parentIds.Contains(o.Id))
                .Select(o => new { o.Id, o.Number }).ToDictionaryAsync(o => o.Id, o => o.Number);

        // Allocation names are fetched once for the distinct allocations of the orders that have
        // one.
        var allocationNames = await _allocations.NamesAsync(orders.Where(order => order.Allocation is not null)
            .Select(order => order.Allocation!.Value).Distinct().ToList());
        return orders.Select(order =>
        {
            // Amendments are matched to their parent in memory. For example, an order of 1000 with
            // amendments of 200 and 50 gets a cumulated total of 1250, and only the amendments
            // that have a number appear in AmendmentNumbers.
            var mine = amendments.Where(a => a.AmendmentOfId == order.Id).ToList();
            return new PurchaseOrderDto
            {
                Id = order.Id,
                Number = order.Number,
                Status = order.Status,
                ProjectId = order.ProjectId,
                Allocation = order.Allocation,
                AllocationName = order.Allocation is { } allocation ? allocationNames.GetValueOrDefault(allocation) : null,
                CarrierType = order.CarrierType,
                CarrierId = order.CarrierId,
                ProjectName = order.Carrier is { } carrier ? carrierNames.GetValueOrDefault(carrier) : null,
                SupplierId = order.SupplierId,
                SupplierName = order.SupplierName ?? supplierNames.GetValueOrDefault(order.SupplierId),
                Subject = order.Subject,
                RetentionPercent = order.RetentionPercent,
                RetentionBasis = order.RetentionBasis,
                ExecutionDelay = order.ExecutionDelay,
                SettlementTolerance = order.SettlementTolerance,
                FrameworkContractId = order.FrameworkContractId,
                FrameworkContractNumber = order.FrameworkContractId is { } cid ? contractNumbers.GetValueOrDefault(cid) : null,
                AmendmentOfId = order.AmendmentOfId,
                AmendmentOfNumber = order.AmendmentOfId is { } pid ? parentNumbers.GetValueOrDefault(pid) : null,
                InvoicedTotal = order.InvoicedTotal,
                CreationTime = order.CreationTime,
                SentAt = order.SentAt,
                CancellationReason = order.CancellationReason,
                Notes = order.Notes,
                Lines = order.Lines.Select(l => new PurchaseOrderLineDto
                {
                    Id = l.Id, Designation = l.Designation, Quantity = l.Quantity,
                    Unit = l.Unit, UnitPrice = l.UnitPrice, VatRate = l.VatRate,
                }).ToList(),
                TotalExclTax = order.TotalExclTax,
                TotalVat = order.TotalVat,
                TotalInclTax = order.TotalInclTax,
                RetentionAmount = order.RetentionAmount,
                // Avenants : numéros rattachés, cumulé réel = bon + avenants.
                AmendmentNumbers = mine.Where(a => a.Number is not null).Select(a => a.Number!).ToList(),
                CumulatedTotalInclTax = order.TotalInclTax + mine.Sum(a => a.TotalInclTax),
            };
        }).ToList();
    }

    /// <summary>
    /// Envoi — confirmation de dépenses : l'engagement entre dans les marges.
    /// RG-3 : le document est figé ; l'envoi passe par la brique de confirmation.
    /// </summary>
    public async Task<PurchaseOrderDto> SendAsync(Guid id)
    {
        // Sending is accepted from Draft and also from AwaitingApproval, so an order waiting for a
        // decision can be submitted again.
        var order = await LoadAsync(id);
        if (order.Status is not PurchaseOrderStatus.Draft and not PurchaseOrderStatus.AwaitingApproval)
            throw new AppException("Ce bon de commande a déjà été envoyé.");
        if (order.Lines.Count == 0) throw new AppException("Un bon de commande a besoin d'au moins une ligne.");
        if (order.TotalInclTax <= 0) throw new AppException("Un bon de commande a besoin d'un total positif.");
        // The framework contract service checks the order after the line and total checks and
        // before the validation step; it may throw and stop the send.
        await _frameworks.EnsureOrderFitsAsync(order); // RG-1 : contre-validation, non condition

        // L'envoi engage une dépense — validation + délégation + brique.
        var supplier = await _suppliers.GetAll().AsNoTracking().FirstOrDefaultAsync(s => s.Id == order.SupplierId);
        // The validation service either runs MarkSentAsync at once or records a pending act. If
        // the supplier is not found, the label has an empty name before the subject, and
        // MarkSentAsync keeps the order's stored name.
        var step = await _validations.SubmitOrExecuteAsync(ValidationActType.PurchaseOrder, order.TotalInclTax,
            $"{supplier?.CompanyName} — {order.Subject}", order.Id, () => MarkSentAsync(order, supplier?.CompanyName));
        // Only a draft moves to AwaitingApproval. An order that was already awaiting approval and
        // is submitted again keeps its status without another save here.
        if (!step.Executed && order.Status == PurchaseOrderStatus.Draft)
        {
            order.Status = PurchaseOrderStatus.AwaitingApproval;
            await _unitOfWork.SaveChangesAsync();
        }
        return (await ToDtosAsync([order]))[0];
    }

    /// <summary>Le porteur se prononce sur l'envoi en attente.</summary>
    public async Task ApplySendDecisionAsync(Guid id, bool approved)
    {
        var order = await LoadAsync(id);
        // Returns silently when the order is no longer awaiting approval, so a repeated or late
        // decision has no effect.
        if (order.Status != PurchaseOrderStatus.AwaitingApproval) return; // déjà tranché
        if (approved)
        {
            var supplier = await _suppliers.GetAll().AsNoTracking().FirstOrDefaultAsync(s => s.Id == order.SupplierId);
            await MarkSentAsync(order, supplier?.CompanyName);
        }
        else
        {
            // A rejection sends the order back to Draft, which makes it editable again through
            // SaveDraftAsync.
            order.Status = PurchaseOrderStatus.Draft;
            await _unitOfWork.SaveChangesAsync();
        }
    }

    private async Task MarkSentAsync(PurchaseOrder order, string? supplierName)
    {
        // A number is drawn from the "BC" sequence for the current year only when the order has
        // none, so an order never gets a second number.
        order.Number ??= await _sequences.NextAsync("BC", DateTime.Now.Year);
        // The supplier name is stored on the order when sending. A missing supplier keeps any
        // earlier stored name instead of overwriting it with null.
        order.SupplierName = supplierName ?? order.SupplierName;
        order.Status = PurchaseOrderStatus.Sent;
        // SentAt uses local server time, which is also what the "Date" sort key reads first.
        order.SentAt = DateTime.Now;
        await _unitOfWork.SaveChangesAsync();
    }

    /// <summary>
    /// A reason is required, and cancellation is refused only for orders that are already cancelled
    /// or settled. Drafts and orders awaiting approval can be cancelled too.
    /// </summary>
    public async Task<PurchaseOrderDto> CancelAsync(Guid id, string reason)
    {
        if (string.IsNullOrWhiteSpace(reason))
            throw new AppException("L'annulation d'un bon de commande doit porter un motif.");
        var order = await LoadAsync(id);
        if (order.Status == PurchaseOrderStatus.Cancelled)
            throw new AppException("Ce bon de commande est déjà annulé.");
        if (order.Status == PurchaseOrderStatus.Settled)
            throw new AppException("Un bon de commande soldé ne s'annule plus.");
        order.Status = PurchaseOrderStatus.Cancelled;
        order.CancelledAt = DateTime.Now;
        order.CancellationReason = reason.Trim();
        await _unitOfWork.SaveChangesAsync();
        return (await ToDtosAsync([order]))[0];
    }

    public async Task DeleteDraftAsync(Guid id)
    {
        var order = await LoadAsync(id);
        // RG-2 : on ne supprime pas un document d'engagement envoyé.
        if (order.Status != PurchaseOrderStatus.Draft)
            throw new AppException("Seul un brouillon se supprime ; un bon de commande envoyé s'annule (RG-2).");
        // Only drafts reach this point. The delete and the save happen in one unit of work, so the
        // lines go with the order as far as the repository deletes them.
        await _orders.DeleteAsync(order);
        await _unitOfWork.SaveChangesAsync();
    }

    /// <summary>
    /// Ventile ou déventile un bon déjà émis sur une prestation de l'enveloppe.
    /// RG-3 : le ventilage n'engage pas le budget — il ne se fige qu'à la validation de la dépense.
    /// </summary>
    public async Task<PurchaseOrderDto> SetAllocationAsync(Guid id, AllocationRef? allocation)
    {
        // Allocation can change in any status except Cancelled, including after sending.
        var order = await LoadAsync(id);
        if (order.Status == PurchaseOrderStatus.Cancelled)
            throw new AppException("Un bon de commande annulé ne se ventile plus.");
        // The order's stored carrier is used, so an order saved without one cannot be allocated.
        var carrier = order.Carrier ?? throw new AppException($"{nameof(PurchaseOrder)}CarrierRequired");
        await ApplyAllocationAsync(allocation, order, carrier);
        await _unitOfWork.SaveChangesAsync();
        return (await ToDtosAsync([order]))[0];
    }

    /// <summary>
    /// Cumul des situations reçu depuis la facturation : porte la progression,
    /// clôture à l'atteinte de l'engagement − tolérance ; le dépassement doit être validé (RG-4).
    /// </summary>
    public async Task<PurchaseOrderDto> RegisterInvoicedTotalAsync(Guid id, decimal invoicedTotal)
    {
        // The value given is the new cumulative invoiced amount and replaces the previous one; it
        // is not added to it.
        var order = await LoadAsync(id);
        if (!order.IsCommitted) throw new AppException("Seul un bon de commande envoyé reçoit des situations (#362).");
        // RG-4 : un cumul au-delà de la tolérance est un dépassement.
        if (invoicedTotal > order.TotalInclTax + order.SettlementTolerance)
            throw new AppException("Le cumul facturé dépasse le montant engagé au-delà de la tolérance — dépassement à faire valider (RG-4).");
        order.InvoicedTotal = invoicedTotal;
        // For example, with a total of 10000 and a tolerance of 100, a cumulative amount of 10150
        // is rejected above, 9950 settles the order, 5000 makes it partially invoiced, and 0
        // leaves the status unchanged.
        order.Status = invoicedTotal >= order.TotalInclTax - order.SettlementTolerance ? PurchaseOrderStatus.Settled
            : invoicedTotal > 0 ? PurchaseOrderStatus.PartiallyInvoiced : order.Status;
        await _unitOfWork.SaveChangesAsync();
        return (await ToDtosAsync([order]))[0];
    }

    /// <summary>Portefeuille engagé d'un dossier (alimentera la marge).</summary>
    public async Task<ProjectCommitmentDto> GetProjectCommitmentAsync(Guid projectId)
    {
        // Only committed orders of the project are loaded, with their lines, and the sums and
        // count are computed in memory; a project with none gets zeros.
        var orders = await _orders.GetAll().AsNoTracking().Include(o => o.Lines)
            .Where(PurchaseOrder.Committed).Where(o => o.ProjectId == projectId).ToListAsync();
        return new ProjectCommitmentDto
        {
            CommittedInclTax = orders.Sum(o => o.TotalInclTax),
            InvoicedTotal = orders.Sum(o => o.InvoicedTotal),
            OrderCount = orders.Count,
        };
    }

    /// <summary>
    /// Loads the order with tracking and its lines, so callers can change it and persist with
    /// SaveChangesAsync. An unknown id throws instead of returning null.
    /// </summary>
    private async Task<PurchaseOrder> LoadAsync(Guid id) =>
        await _orders.GetAll().Include(o => o.Lines).FirstOrDefaultAsync(o => o.Id == id)
        ?? throw new AppException("Bon de commande introuvable.");
}
