/*
 * Builds a budget report for one site's construction phases and saves a single phase's budget.
 * GetReportAsync reads the site's phases in their set order, its committed purchase orders, the
 * payments recorded against those orders, and the payment dues charged directly to a phase. It
 * adds each order's totals to the phase the order is allocated to. It adds direct dues to their
 * phase in the same way. Orders without a matching phase are totalled separately as unallocated.
 * SaveBudgetAsync sets or clears one phase's budget and commits it through the unit of work.
 */
using CytaVex.Domain;
using CytaVex.Purchases;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Chantier;

public class PhaseBudgetService : AppServiceBase, IPhaseBudgetService
{
    private readonly IRepository<ConstructionPhase, Guid> _phases;
    private readonly IRepository<PurchaseOrder, Guid> _orders;
    private readonly IRepository<SupplierPaymentDue, Guid> _dues;
    private readonly IUnitOfWork _unitOfWork;

    public PhaseBudgetService(
        IRepository<ConstructionPhase, Guid> phases,
        IRepository<PurchaseOrder, Guid> orders,
        IRepository<SupplierPaymentDue, Guid> dues,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany
    ) : base(currentUser, currentCompany)
    {
        _phases = phases;
        _orders = orders;
        _dues = dues;
        _unitOfWork = unitOfWork;
    }

    public async Task<PhaseBudgetReportDto> GetReportAsync(Carriers.CarrierRef site)
    {
        var phases = await _phases
            .GetAll()
            .AsNoTracking()
            .Where(phase => phase.CarrierType == site.Kind && phase.CarrierId == site.Id)
            .OrderBy(phase => phase.Order)
            .ToListAsync();
        // Only orders that pass PurchaseOrder.Committed and belong to the same site are read, with
        // their lines loaded eagerly.
        var orders = await _orders
            .GetAll()
            .AsNoTracking()
            .Where(PurchaseOrder.Committed)
            .Where(order => order.CarrierType == site.Kind && order.CarrierId == site.Id)
            .Include(order => order.Lines)
            .ToListAsync();
        var rows = phases
            .Select(phase => new PhaseBudgetRowDto
            {
                PhaseId = phase.Id,
                PhaseName = phase.Name,
                Order = phase.Order,
                Budget = phase.Budget,
            })
            .ToList();

        var orderIds = orders.Select(order => order.Id).ToList();
        // Payments are fetched only for the orders read above and summed per order in memory, so
        // two dues of 300 and 200 on one order give 500 for that order.
        var paid = await _dues
            .GetAll()
            .AsNoTracking()
            .Where(due => due.PurchaseOrderId != null && orderIds.Contains(due.PurchaseOrderId.Value))
            .Select(due => new
            {
                OrderId = due.PurchaseOrderId!.Value,
                due.PaidAmount,
            })
            .ToListAsync();
        var paidByOrder = paid
            .GroupBy(due => due.OrderId)
            .ToDictionary(group => group.Key, group => group.Sum(due => due.PaidAmount));

        // Dotations FINANCIERES : depense sans commande d'achat, imputee directement a une phase.
        var direct = await _dues
            .GetAll()
            .AsNoTracking()
            .Where(due => due.PurchaseOrderId == null
                && due.AllocationType == "phase"
                && due.AllocationId != null)
            .Select(due => new
            {
                PhaseId = due.AllocationId!.Value,
                due.Amount,
                due.PaidAmount,
            })
            .ToListAsync();

        // The dictionary holds the same row objects as rows, so the totals added below appear in
        // the returned Phases.
        var byPhase = rows.ToDictionary(row => row.PhaseId);
        decimal unallocated = 0;
        var unallocatedCount = 0;
        foreach (var order in orders)
        {
            // Pas encore imputee ou imputee a un autre chantier : sa depense reste hors des phases.
            if (order.Allocation is not { Kind: "phase" } allocation || !byPhase.TryGetValue(allocation.Id, out var row))
            {
                // For example, an order of 1,200 with no phase allocation adds 1,200 to the
                // unallocated amount and 1 to the count. Its payments are counted nowhere.
                unallocated += order.TotalInclTax;
                unallocatedCount++;
                continue;
            }
            row.Committed += order.TotalInclTax;
            row.Invoiced += order.InvoicedTotal;
            // An order with no payment dues adds 0 here.
            row.Paid += paidByOrder.GetValueOrDefault(order.Id);
            row.OrderCount++;
        }
        foreach (var extra in direct)
        {
            // The direct-dues query has no site filter, so this lookup drops any due whose phase
            // is not one of this site's phases.
            if (!byPhase.TryGetValue(extra.PhaseId, out var row))
                continue;
            // Direct dues raise Committed and Paid but leave Invoiced and OrderCount unchanged.
            row.Committed += extra.Amount;
            row.Paid += extra.PaidAmount;
        }

        return new PhaseBudgetReportDto
        {
            Phases = rows,
            Unallocated = unallocated,
            UnallocatedOrderCount = unallocatedCount,
        };
    }

    public async Task SaveBudgetAsync(Guid phaseId, decimal? budget)
    {
        // This query is tracked, unlike the report queries, so the change can be persisted. An
        // unknown id throws AppException.
        var phase =
            await _phases.GetAll().FirstOrDefaultAsync(candidate => candidate.Id == phaseId)
            ?? throw new AppException("Phase introuvable.");
        phase.Budget = budget;
        await _phases.UpdateAsync(phase);
        await _unitOfWork.SaveChangesAsync();
    }
}
