/*
 * Manages framework contracts, which cap the total value of purchase orders placed with one
 * supplier. Each read also works out the contract's consumption: the tax-inclusive total and the
 * count of its non-cancelled orders. That figure comes from one batched query and is attached to
 * each DTO. SaveAsync checks the input, freezes the supplier once any order references the
 * contract, numbers new contracts from a sequence, and reloads the result through GetAsync.
 * EnsureOrderFitsAsync guards a single order: it checks the supplier, the open status, and that
 * prior consumption plus the order's total stays within the ceiling.
 */
using CytaVex;
using CytaVex.Company;
using CytaVex.Domain;
using CytaVex.Formatting;
using CytaVex.Infrastructure;
using CytaVex.Suppliers;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Purchases;

public class FrameworkContractService(
    IRepository<FrameworkContract, Guid> contracts,
    IRepository<PurchaseOrder, Guid> orders,
    IRepository<Supplier, Guid> suppliers,
    INumberSequenceService numbers,
    IUnitOfWork unitOfWork,
    ICurrentUser currentUser,
    ICurrentCompany currentCompany)
    : AppServiceBase(currentUser, currentCompany), IFrameworkContractService
{
    // 80 % du plafond consommé : on prévient avant la limite, pas après
    public const decimal AlertPercent = 80m;

    // Consommé par contrat : TTC des bons non annulés + leur nombre.
    private async Task<Dictionary<Guid, (decimal Consumed, int Count)>> ConsumptionAsync(
        IReadOnlyCollection<Guid> contractIds)
    {
        // All matching orders are loaded with their lines, and the totals are summed in memory.
        // Cancelled orders are left out so they no longer use up the ceiling.
        var orders_ = await orders.GetAll().AsNoTracking()
            .Include(o => o.Lines)
            .Where(o => o.FrameworkContractId != null
                        && contractIds.Contains(o.FrameworkContractId!.Value)
                        && o.Status != PurchaseOrderStatus.Cancelled)
            .ToListAsync();

        // A contract with no qualifying order gets no entry here.
        return orders_.GroupBy(o => o.FrameworkContractId!.Value)
            .ToDictionary(g => g.Key, g => (g.Sum(o => o.TotalInclTax), g.Count()));
    }

    private async Task<List<FrameworkContractDto>> MapAsync(List<FrameworkContract> contracts)
    {
        var consumption = await ConsumptionAsync(contracts.Select(c => c.Id).ToList());
        return contracts.Select(c =>
        {
            // A missing entry yields (0, 0). Example: orders of 1,200, 300 and 500, with the 500
            // cancelled, give consumed 1,500 and count 2.
            var (consumed, count) = consumption.GetValueOrDefault(c.Id);
            return new FrameworkContractDto
            {
                Id = c.Id,
                Number = c.Number,
                SupplierId = c.SupplierId,
                SupplierName = c.SupplierName,
                Subject = c.Subject,
                Ceiling = c.Ceiling,
                StartDate = c.StartDate,
                EndDate = c.EndDate,
                Notes = c.Notes,
                Status = c.Status,
                Consumed = consumed,
                OrderCount = count
            };
        }).ToList();
    }

    public async Task<List<FrameworkContractDto>> GetAllAsync(bool includeClosed = false)
    {
        var query = contracts.GetAll().AsNoTracking();
        // By default only Open contracts are returned, newest start date first.
        if (!includeClosed)
            query = query.Where(c => c.Status == FrameworkContractStatus.Open);

        var all = await query.OrderByDescending(c => c.StartDate).ToListAsync();
        return await MapAsync(all);
    }

    public async Task<FrameworkContractDto?> GetAsync(Guid id)
    {
        var contract = await contracts.GetAll().AsNoTracking()
            .FirstOrDefaultAsync(c => c.Id == id);
        // Wrapping the single contract in a list reuses the batched consumption lookup. Null means
        // the id was not found.
        return contract == null ? null : (await MapAsync([contract]))[0];
    }

    // Contrats encore ouverts d'un fournisseur
    public async Task<List<FrameworkContractDto>> GetForSupplierAsync(Guid supplierId)
    {
        var all = await contracts.GetAll().AsNoTracking()
            .Where(c => c.SupplierId == supplierId && c.Status == FrameworkContractStatus.Open)
            .OrderBy(c => c.Number)
            .ToListAsync();
        return await MapAsync(all);
    }

    public async Task<FrameworkContractDto> SaveAsync(FrameworkContractDto input)
    {
        // Validation runs before any database access. The ceiling must be strictly positive. The
        // period compares date parts only, so an end on the start day is accepted.
        if (string.IsNullOrWhiteSpace(input.Subject))
            throw new AppException("FrameworkNeedsSubject");
        if (input.Ceiling <= 0m)
            throw new AppException("FrameworkNeedsCeiling");
        if (input.EndDate is { } end && end.Date < input.StartDate.Date)
            throw new AppException("FrameworkPeriodInverted");

        // The supplier is loaded to copy its name onto the contract. An unknown supplier rejects
        // the save.
        var supplier = await suppliers.GetAll().AsNoTracking()
            .FirstOrDefaultAsync(s => s.Id == input.SupplierId)
            ?? throw new AppException("SupplierNotFound");

        // Guid.Empty marks a new contract. A non-empty id that is not found also ends up as a new
        // contract with a fresh id.
        var existing = input.Id == Guid.Empty
            ? null
            : await contracts.GetAll().FirstOrDefaultAsync(c => c.Id == input.Id);

        // Le fournisseur d'un contrat déjà engagé est figé
        if (existing != null && existing.SupplierId != input.SupplierId)
        {
            // Any linked order counts here, cancelled ones included, unlike the consumption total.
            var consumed = await orders.GetAll().AsNoTracking()
                .AnyAsync(o => o.FrameworkContractId == existing.Id);
            if (consumed)
                throw new AppException("FrameworkSupplierFrozen");
        }

        // Only new contracts draw a number from the "MC" sequence. Existing ones keep their number
        // and status.
        var contract = existing ?? new FrameworkContract
        {
            Id = Guid.NewGuid(),
            CompanyId = CurrentCompany.CompanyId,
            Number = await numbers.NextAsync("MC")
        };

        contract.SupplierId = input.SupplierId;
        // A null company name is stored as an empty string.
        contract.SupplierName = supplier.CompanyName ?? string.Empty;
        contract.Subject = input.Subject.Trim();
        // Math.Round defaults to rounding half to even, so 1000.005 becomes 1000.00.
        contract.Ceiling = Math.Round(input.Ceiling, 2);
        contract.StartDate = input.StartDate.Date;
        contract.EndDate = input.EndDate?.Date;
        contract.Notes = string.IsNullOrWhiteSpace(input.Notes) ? null : input.Notes.Trim();

        if (existing == null)
            await contracts.InsertAsync(contract);
        else
            await contracts.UpdateAsync(contract);

        await unitOfWork.SaveChangesAsync();
        // Reloading makes the returned DTO carry the consumption figures. The contract was just
        // saved, so the result is not null.
        return (await GetAsync(contract.Id))!;
    }

    public async Task CloseAsync(Guid id)
    {
        // An unknown id throws here, whereas DeleteAsync returns silently. Status is overwritten
        // without checking it, so closing twice is harmless.
        var contract = await contracts.GetAll().FirstOrDefaultAsync(c => c.Id == id)
            ?? throw new AppException("FrameworkNotFound");
        contract.Status = FrameworkContractStatus.Closed;
        await contracts.UpdateAsync(contract);
        await unitOfWork.SaveChangesAsync();
    }

    // Un contrat utilisé par au moins un bon ne se supprime pas.
    public async Task DeleteAsync(Guid id)
    {
        var contract = await contracts.GetAll().FirstOrDefaultAsync(c => c.Id == id);
        if (contract == null) return;

        // Any referencing order blocks deletion, even a cancelled one.
        var used = await orders.GetAll().AsNoTracking()
            .AnyAsync(o => o.FrameworkContractId == id);
        if (used)
            throw new AppException("FrameworkHasOrders");

        await contracts.DeleteAsync(contract);
        await unitOfWork.SaveChangesAsync();
    }

    public async Task<List<PurchaseOrderDto>> GetOrdersAsync(Guid id)
    {
        var all = await orders.GetAll().AsNoTracking()
            .Include(o => o.Lines)
            .Where(o => o.FrameworkContractId == id)
            .OrderByDescending(o => o.CreationTime)
            .ToListAsync();

        // Only header fields and totals are copied; lines are not mapped into the DTO.
        return all.Select(o => new PurchaseOrderDto
        {
            Id = o.Id,
            Number = o.Number,
            Status = o.Status,
            SupplierId = o.SupplierId,
            SupplierName = o.SupplierName,
            Subject = o.Subject,
            CreationTime = o.CreationTime,
            SentAt = o.SentAt,
            TotalInclTax = o.TotalInclTax,
            TotalExclTax = o.TotalExclTax,
            TotalVat = o.TotalVat,
            FrameworkContractId = o.FrameworkContractId
        }).ToList();
    }

    // Garde-fou : un bon de marché ne dépasse pas le plafond.
    public async Task EnsureOrderFitsAsync(PurchaseOrder order)
    {
        // An order without a contract passes without any check.
        if (order.FrameworkContractId is not { } contractId) return;

        var contract = await contracts.GetAll().AsNoTracking()
            .FirstOrDefaultAsync(c => c.Id == contractId)
            ?? throw new AppException("FrameworkNotFound");

        if (contract.SupplierId != order.SupplierId)
            throw new AppException("FrameworkSupplierMismatch");

        if (contract.Status != FrameworkContractStatus.Open)
            throw new AppException("FrameworkClosed");

        // The order's own Id is excluded, so re-checking an already saved order does not count it
        // twice. Cancelled orders are excluded as well.
        var alreadyConsumed = (await orders.GetAll().AsNoTracking()
                .Include(o => o.Lines)
                .Where(o => o.FrameworkContractId == contractId
                            && o.Id != order.Id
                            && o.Status != PurchaseOrderStatus.Cancelled)
                .ToListAsync())
            .Sum(o => o.TotalInclTax);

        var total = alreadyConsumed + order.TotalInclTax;
        // Reaching the ceiling exactly is allowed. Example: ceiling 10,000, prior 8,500, order
        // 2,000 gives 10,500 and throws, showing 1,500 remaining. The remaining amount is clamped
        // at zero when prior orders already exceed the ceiling.
        if (total > contract.Ceiling)
        {
            // Amounts in the message use French formatting and the current currency format.
            var culture = FrenchTypography.French;

            string Money(decimal value) => CurrencyFormat.Current.Write(value, culture);

            throw new AppException(
                $"Le bon de commande dépasse le plafond du marché {contract.Number} " +
                $"({contract.SupplierName}) : {Money(alreadyConsumed)} déjà engagés + " +
                $"{Money(order.TotalInclTax)} = {Money(total)}, " +
                $"pour un plafond de {Money(contract.Ceiling)} " +
                $"(reste {Money(Math.Max(0m, contract.Ceiling - alreadyConsumed))}).");
        }
    }
}
