/*
 * Keeps a project's ProjectStats row up to date and lists all stats rows; the other CRUD calls
 * come from AsyncCrudAppService. UpdateProjectStatisticsAsync loads a project with its bloc, floor
 * and apartment tree and its stats, plus every cashier entry for that project. It then recounts
 * apartments by status, totals the payments and derives a progress percentage. Finally it saves
 * the stats row through the base repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.BackgroundJobs;
using Abp.Domain.Repositories;
using Abp.Domain.Uow;
using Abp.Extensions;

using cytaVex.Cashiers;
using cytaVex.Clients.Dtos;
using cytaVex.Projects.Dtos;
using cytaVex.Projects.Jobs;
using cytaVex.Projects.Pipeline.Dto;
using cytaVex.Projects.Pipeline.Pipline_Configuration;
using cytaVex.Projects.Pipline_Configuration.Dto;
using cytaVex.Projects.SaleAgents.dto;

using Microsoft.AspNetCore.Http.Features;

using System.Linq.Dynamic.Core;

using ReactiveUI;

using Microsoft.EntityFrameworkCore;
using Abp.EntityFrameworkCore;
using cytaVex.Projects.Pipeline;
using Abp.Application.Services.Dto;

namespace cytaVex.Projects.Statistics
{
    public class ProjectStatisticsAppService : AsyncCrudAppService<ProjectStats, ProjectStatsDto,Guid, PagedClientResultRequestDto>, IProjectStatisticsAppService
    {
        private readonly IRepository<Cashier, Guid> _cashierRepository;
          /// <summary>
          /// Despite its name, this repository serves Project; stats rows are reached through each
          /// project's ProjectStats navigation.
          /// </summary>
          private readonly IRepository<Project, Guid> _projectStatsRepository;
        public ProjectStatisticsAppService(IRepository<Project, Guid> projectStatsRepository, IRepository<Cashier, Guid> cashierRepository, IRepository<ProjectStats, Guid> repository) : base(repository)
        {
            _projectStatsRepository = projectStatsRepository;
            _cashierRepository = cashierRepository;
        }

        public async Task UpdateProjectStatisticsAsync(Guid? projectId)
        {
            // The Include chain loads the whole tree in one query so the status counts below run
            // in memory. A null or unmatched projectId leaves stat null, and then nothing is
            // saved.
            var stat = await _projectStatsRepository.GetAll().Include(x => x.Blocs).ThenInclude(x => x.Floors).ThenInclude(x => x.Apartments).ThenInclude(x => x.Client).Include(x => x.ProjectStats)
                .FirstOrDefaultAsync(g => g.Id == projectId);
            var cashiers = await _cashierRepository.GetAll().Where(x => x.ProjectId == projectId).ToListAsync();
            if (stat != null)
            {
                stat.ProjectStats.AvailableApartmentCount = stat.Blocs.SelectMany(B => B.Floors).SelectMany(F => F.Apartments).Count(a => a.Status == Status.Available);
                stat.ProjectStats.ReserveApartmentCount = stat.Blocs.SelectMany(B => B.Floors).SelectMany(F => F.Apartments).Count(A => A.Status == Status.OnHold);
                stat.ProjectStats.SoldApartmentCount = stat.Blocs.SelectMany(B => B.Floors).SelectMany(F => F.Apartments).Count(A => A.Status == Status.Sold);
                // Sums every cashier amount for the project whatever its entity or transaction
                // type, so supplier payments and outcomes count too.
                stat.ProjectStats.TotalPayment = cashiers.Sum(x => x.Amount);
                stat.ProjectStats.PaymentByClient = CalculatePaymentByClient(cashiers);
                stat.ProjectStats.PaymentBySupplier = cashiers.Where(x => x.EntityType == CashierEntityType.Supplier).Sum(x => x.Amount);
                try
                {
                    // Example: a PaymentByClient of 3800 over a TotalPrice of 20000 gives 0.19,
                    // times 100 is 19. Math.Round rounds half to even by default, so 12.5 becomes
                    // 12. If the division throws DivideByZeroException, progress is set to 0.
                    stat.ProjectStats.PrograssBar = Math.Round((double)(stat.ProjectStats.PaymentByClient / stat.ProjectStats.TotalPrice) * 100);
                }
                catch (DivideByZeroException)
                {
                    stat.ProjectStats.PrograssBar = 0;
                }
                await Repository.UpdateAsync(stat.ProjectStats);
            }

            }
        public async Task<PagedResultDto<ProjectStatsDto>> GetAllAsync(PagedProjectResultRequestDto input)
        {
            // The count and the items come from the same query, so totalCount equals the number of
            // items returned.
            var query = Repository.GetAll();
            var totalCount = await query.CountAsync();
            var items = await query.ToListAsync();
            return new PagedResultDto<ProjectStatsDto>(totalCount, items.Select(MapToEntityDto).ToList());
        }
        /// <summary>
        /// Net client money is client income minus client outcome. Summing as decimal? makes an
        /// empty group 0. Example: an income of 5000 and an outcome of 1200 give 3800.
        /// </summary>
        private static decimal? CalculatePaymentByClient(List<Cashier> cashiers)
        {
            var income = cashiers
                .Where(x => x.EntityType == CashierEntityType.Client && x.TransactionType == TransactionType.Income)
                .Sum(x => (decimal?)x.Amount);

            var outcome = cashiers
                .Where(x => x.EntityType == CashierEntityType.Client && x.TransactionType == TransactionType.Outcome)
                .Sum(x => (decimal?)x.Amount);

            return income - outcome;
        }
        /// <summary>
        /// Sold apartments as a percentage of all apartments: 3 sold of 12 gives 25. A project with
        /// no apartments yields 0 instead of dividing by zero.
        /// </summary>
        private decimal CalculatePercentage(Project project)
        {
            var totalApartments = project.Blocs
            .SelectMany(b => b.Floors)
            .SelectMany(f => f.Apartments)
            .Count();
            var soldApartments = project.Blocs
           .SelectMany(b => b.Floors)
           .SelectMany(f => f.Apartments)
           .Count(a => a.Status == Status.Sold);
            return totalApartments == 0 ? 0 : ((decimal)soldApartments / totalApartments) * 100;
        }
    }

}
