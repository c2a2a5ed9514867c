/*
 * Recomputes a client's payment statistics by comparing the price of property units the client has
 * committed to with the net cash recorded at the till for that client. CalculatePayment finds or
 * creates the client's stats row inside one transaction. It then calls CommittedPrice and
 * PaidIntoTheTill and stores the paid amount, the remaining balance and a percentage. Both helpers
 * only read, without change tracking.
 */
using System.Linq.Expressions;
using CytaVex.Cashiers;
using CytaVex.Domain;
using CytaVex.Projects;
using PropertyStatus = CytaVex.Projects.Status;
using CytaVex.Clients.Dtos;
using CytaVex.Clients;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Clients;

public class ClientStatsAppService(
    IRepository<ClientStats, Guid> clientStatsRepository,
    IUnitOfWork unitOfWork,
    IRepository<Apartment, Guid> apartmentRepo,
    IRepository<Premise, Guid> premiseRepo,
    IRepository<Parking, Guid> parkingRepo,
    IRepository<Cashier, Guid> cashierRepo,
    ICurrentUser currentUser,
    ICurrentCompany currentCompany
)
    : CrudAppServiceBase<ClientStats, ClientStatsDto, Guid>(clientStatsRepository, unitOfWork, currentUser, currentCompany),
      IClientStatsAppService
{
    private readonly IRepository<ClientStats, Guid> _clientStatsRepository = clientStatsRepository;
    private readonly IRepository<Apartment, Guid> _apartmentRepo = apartmentRepo;
    private readonly IRepository<Premise, Guid> _premiseRepo = premiseRepo;
    private readonly IRepository<Parking, Guid> _parkingRepo = parkingRepo;
    private readonly IRepository<Cashier, Guid> _cashierRepo = cashierRepo;

    public async Task CalculatePayment(Guid? clientId)
    {
        // A null client id does nothing, and no transaction is opened.
        if (clientId.HasValue)
        {
            await using var transaction = await UnitOfWork.BeginTransactionAsync();

            var extra = await Repository.FirstOrDefaultAsync(s => s.ClientId == clientId);

            if (extra == null)
            {
                extra = new ClientStats()
                {
                    Id = Guid.NewGuid(),
                    ClientId = clientId.Value
                };

                extra = await Repository.InsertAsync(extra);
                // The new row is saved straight away so that the later update works on a stored
                // row.
                await UnitOfWork.SaveChangesAsync();
            }

            var totalPrice = CommittedPrice(clientId.Value);
            var totalUsed = PaidIntoTheTill(clientId.Value);

            extra.TotalPayment = totalUsed;
            // Goes negative when the net paid exceeds the committed price.
            extra.RestTotalPayment = totalPrice - totalUsed;
            // Paid over price as a rounded percentage, so 25,000 of 100,000 gives 25. A zero price
            // gives 0, which avoids a division by zero.
            extra.PrograssBar = totalPrice > 0 ? Math.Round(totalUsed / totalPrice * 100) : 0;

            await _clientStatsRepository.UpdateAsync(extra);
            await UnitOfWork.SaveChangesAsync();
            await transaction.CommitAsync();
        }
    }

    private decimal PaidIntoTheTill(Guid clientId)
    {
        // Only entries that are not removed and are linked to this client count.
        var cashier = _cashierRepo.GetAll().AsNoTracking()
            .Where(x => !x.IsRemoved && x.EntityType == CashierEntityType.Client && x.EntityId == clientId);

        var transactions = cashier
        .Select(s => new { s.Amount, s.TransactionType}).ToList();
        var totalInPaid = transactions.Where(s => s.TransactionType == TransactionType.In).Sum(s => s.Amount);
        var totalOutPaid = transactions.Where(s => s.TransactionType == TransactionType.Out).Sum(s => s.Amount);

        // Net paid is incoming minus outgoing, and each total is rounded to a whole number first.
        // For example, 100.6 and 20.4 become 101 and 20, which gives 81.
        return Convert.ToInt64(totalInPaid) - Convert.ToInt64(totalOutPaid);
    }

    /// <summary>The units a client is committed to: booked, sold or delivered.</summary>
    private static readonly PropertyStatus[] Committed = [PropertyStatus.Reserved, PropertyStatus.Sold, PropertyStatus.Delivered];

    private decimal CommittedPrice(Guid clientId)
    {
        // Rows are loaded into memory first so that UnitPricing.Agreed runs on each apartment's
        // amount, size and price.
        var apartmentPrice = _apartmentRepo.GetAll().AsNoTracking()
            .Where(a => a.ClientId == clientId && Committed.Contains(a.Status))
            .Select(a => new { a.Amount, a.Size, a.Price }).ToList()
            .Sum(a => UnitPricing.Agreed(a.Amount, a.Size, a.Price));
        // Premise and parking totals are summed in the query, and an empty or null sum counts as
        // 0.
        var premisePrice = _premiseRepo.GetAll().AsNoTracking()
            .Where(p => p.ClientId == clientId && Committed.Contains(p.Status))
            .Sum(p => p.TotalPrice) ?? 0;
        var parkingPrice = _parkingRepo.GetAll().AsNoTracking()
            .Where(p => p.ClientId == clientId && Committed.Contains(p.Status))
            .Sum(p => p.TotalPrice) ?? 0;

        return apartmentPrice + premisePrice + parkingPrice;
    }
}
