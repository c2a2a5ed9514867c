/*
 * Recomputes a project's summary row of counts and payment totals from its blocs, floors,
 * apartments, parkings, premises and cashier entries. UpdateProjectStatisticsAsync loads the
 * project graph and the project's cashier list, then gets the stats row through
 * StatisticsRowAsync. It fills each figure from the loaded data and commits. The static helpers
 * PaidWith and CalculatePaymentByClient each reduce an in-memory list to one amount. Nothing is
 * written when the id matches no project.
 */
using CytaVex.Cashiers;
using CytaVex.Clients;
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Projects.Dtos;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Projects.Statistics;

/// <summary>
/// CRUD service over ProjectStats rows; Repository and CommitAsync come from the base class and act
/// on those rows.
/// </summary>
public class ProjectStatisticsAppService : CrudAppServiceBase<ProjectStats, ProjectStatsDto, Guid> , IProjectStatisticsAppService
{
    private readonly IRepository<Cashiers.Cashier,Guid> _cashierRepository;
    /// <summary>
    /// Despite its name, this repository reads Project entities, not stats rows.
    /// </summary>
    private readonly IRepository<Project,Guid> _projectStatsRepository;
    public ProjectStatisticsAppService(IRepository<Project,Guid> projectStatsRepository,
        IRepository<Cashiers.Cashier,Guid> cashierRepository,
        IRepository<ProjectStats,Guid> repository, IUnitOfWork unitOfWork, 
        ICurrentUser currentUser, ICurrentCompany currentCompany) : base(repository, unitOfWork, currentUser, currentCompany)
    {
        _projectStatsRepository = projectStatsRepository;
        _cashierRepository = cashierRepository;
    }

    /// <summary>
    /// Returns the project's stats row, creating it when absent. A new row is inserted and
    /// committed at once, so it already exists before the caller fills and updates it.
    /// </summary>
    private async Task<ProjectStats> StatisticsRowAsync(Guid projectId)
    {
        var row = await Repository.GetAll().FirstOrDefaultAsync(row => row.ProjectId == projectId);
        if (row != null) return row;

        var created = new ProjectStats { Id = Guid.NewGuid(), ProjectId = projectId };
        await Repository.InsertAsync(created);
        await CommitAsync();
        return created;
    }

    public async Task UpdateProjectStatisticsAsync(Guid? projectId)
    {
        // Eager-loads the apartment tree, with each apartment's client and instalments and their
        // cashier entries, because every figure below is computed in memory from these
        // collections.
        var project = _projectStatsRepository.GetAll()
            .Include(x => x.Blocs).ThenInclude(x => x.Floors).ThenInclude(x => x.Apartments)
            .Include(x => x.Blocs).ThenInclude(x => x.Floors).ThenInclude(x => x.Apartments).ThenInclude(s => s.Client)
            .Include(x => x.Blocs).ThenInclude(x => x.Floors).ThenInclude(x => x.Apartments).ThenInclude(s => s.ScheduleApartment).ThenInclude(s => s.Cashier)
            .Include(x => x.Parkings)
            .Include(x => x.Premises)
            .Include(x => x.ProjectStats)
            .FirstOrDefault(g => g.Id == projectId);
        
        // Loads all of the project's cashier entries, removed ones included; each total that uses
        // this list filters out removed entries itself.
        var cashier = await _cashierRepository.GetAll().Where(x => x.ProjectId == projectId).ToListAsync();

       
        if (project != null)
        {
            var statisticsRow = await StatisticsRowAsync(project.Id);
            statisticsRow.ParkingCount = (project.Parkings ?? []).Count;
            statisticsRow.AvailableParkingCount = (project.Parkings ?? []).Count(x => x.Status == Status.Available);
            statisticsRow.PremiseCount = (project.Premises ?? []).Count;
            statisticsRow.AvailablePremiseCount = (project.Premises ?? []).Count(x => x.Status == Status.Available);
            statisticsRow.BlocCount = (project.Blocs ?? []).Count;
            statisticsRow.FloorCount = (project.Blocs ?? []).Sum(b => b.Floors.Count);
            statisticsRow.ApartmentCount = (project.Blocs ?? []).Sum(b => (b.Floors ?? []).Sum(f => (f.Apartments ?? []).Count));
            statisticsRow.AvailableApartmentCount = project.Blocs.SelectMany(x => x.Floors).SelectMany(x => x.Apartments).Count(x => x.Status == Status.Available);
            statisticsRow.ReserveApartmentCount = project.Blocs.SelectMany(x => x.Floors).SelectMany(x => x.Apartments).Count(x => x.Status == Status.Reserved);
            statisticsRow.SoldApartmentCount = project.Blocs.SelectMany(x => x.Floors).SelectMany(x => x.Apartments).Count(x => x.Status == Status.Sold);
            // Adds every non-removed entry whatever its entity or transaction type, so client
            // expenses and supplier entries count here too.
            statisticsRow.TotalPayment = cashier.Where(x=> !x.IsRemoved ).Sum(x => x.Amount);
            statisticsRow.PaymentByClient = CalculatePaymentByClient(cashier);
            statisticsRow.PaymentBySupplier =cashier.Where(x => x.EntityType == CashierEntityType.Supplier && !x.IsRemoved).Sum(x => x.Amount);
            // Flattens the instalments of every apartment and keeps only those linked to a cashier
            // entry, since PaidWith reads the amount from that entry.
            var instalments = (project.Blocs ?? [])
                .SelectMany(bloc => bloc.Floors ?? [])
                .SelectMany(floor => floor.Apartments ?? [])
                .SelectMany(apartment => apartment.ScheduleApartment ?? [])
                .Where(instalment => instalment.Cashier != null)
                .ToList();

            statisticsRow.PaymentByCash = PaidWith(instalments, PaymentType.Cash);
            statisticsRow.PaymentByCredit = PaidWith(instalments, PaymentType.Credit);
            // Bank transfer and loan are both reported as bank payments.
            statisticsRow.PaymentByBank = PaidWith(instalments, PaymentType.Transfer) + PaidWith(instalments, PaymentType.Loan);
            statisticsRow.TotalPrice = (project.Blocs ?? []).SelectMany(x => x.Floors).SelectMany(x => x.Apartments).Sum(x => x.Amount);
            // Premise sizes are added to apartment sizes, while parkings count toward neither
            // total.
            statisticsRow.TotalSize = (project.Blocs ?? []).SelectMany(x => x.Floors).SelectMany(x => x.Apartments).Sum(x => x.Size) + (project.Premises ?? []).Sum(x => x.Size);
            try
            {
                // Share of the apartments' total price paid by clients, as a whole percentage: 600
                // paid of 2400 gives 0.25, times 100, which is 25. A zero TotalPrice makes the
                // decimal division throw, and the catch below reports 0.
                statisticsRow.PrograssBar = Math.Round((double)(statisticsRow.PaymentByClient / statisticsRow.TotalPrice) * 100);
            }
            catch (DivideByZeroException)
            {
                statisticsRow.PrograssBar = 0;
            }
            
            await Repository.UpdateAsync(statisticsRow);
            await CommitAsync();
        }
    }
    
    /// <summary>
    /// Sums the cashier amounts of instalments with the given payment type; a null amount counts as
    /// 0, and no match gives 0.
    /// </summary>
    private static decimal PaidWith(List<ScheduleApartment> instalments, PaymentType type)
    {
        return instalments
            .Where(instalment => instalment.PaymentType == type)
            .Sum(instalment => instalment.Cashier.Amount ?? 0);
    }
    /// <summary>
    /// Net client money is non-removed client income minus client expense. Income entries of 500
    /// and 300 and an expense of 200 give 600. Sum skips null amounts, so a side with no match is
    /// 0.
    /// </summary>
    private static decimal? CalculatePaymentByClient(List<Cashier> cashiers)
    {
        var income = cashiers.Where(x => x.EntityType == CashierEntityType.Client && x.TransactionType == TransactionType.Income).Where(x => !x.IsRemoved).Sum(x => x.Amount);
        var expense = cashiers.Where(x => x.EntityType == CashierEntityType.Client && x.TransactionType == TransactionType.Expense).Where(x => !x.IsRemoved).Sum(x => x.Amount);
        return income - expense;
    }
    /// <summary>
    /// Percentage of apartments with Sold status among all apartments; 3 sold of 12 gives 25.
    /// </summary>
    private decimal CalculatePercentage(Project project)
        {
            var totalCells = project.Blocs.Sum(b => b.Floors.Sum(f => f.Apartments.Count));
            var occupiedCells = project.Blocs.Sum(b => b.Floors.Sum(f => f.Apartments.Count(a => a.Status == Status.Sold)));

            // A project without apartments returns 0 instead of dividing by zero.
            if (totalCells == 0)
            {
                return 0;
            }

            return (decimal)occupiedCells / totalCells * 100;
        }
}
