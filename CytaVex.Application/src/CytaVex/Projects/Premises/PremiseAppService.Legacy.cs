/*
 * Manages the premises of a project on top of the generic async CRUD service: bulk creation,
 * lookups, assignment to and release from clients, deletion, and each premise's payment schedule.
 * Money movements go through ICashierAppService. Cancelling a sale records an expense for what had
 * been paid, and a schedule line created as paid records an income, both as advance entries.
 * Schedule operations save the unit of work at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.AutoMapper;
using Abp.Domain.Repositories;
using Abp.EntityFrameworkCore.Repositories;
using Abp.UI;
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Microsoft.EntityFrameworkCore;
using cytaVex.Cashiers;
using cytaVex.Cashiers.Dtos;
using cytaVex.Clients;
using cytaVex.Enums;
using cytaVex.Projects.Premises.Dtos;

namespace cytaVex.Projects.Premises;

public class PremiseAppService : AsyncCrudAppService<Premise, GetPremiseDto, Guid, PagedPremiseResultRequestDto,
    CreatePremiseDto, EditPremiseDto>, IPremiseAppService
{
    private readonly ICashierAppService _cashierAppService;
    private readonly IClientStatsAppService _clientStatsAppService;
    private readonly IRepository<SchedulePremise, Guid> _schedulePremiseRepository;

    public PremiseAppService(
        IRepository<Premise, Guid> repository, ICashierAppService cashierAppService,
        IClientStatsAppService clientStatsAppService, IRepository<SchedulePremise, Guid> schedulePremiseRepository
    ) : base(repository)
    {
        _cashierAppService = cashierAppService;
        _clientStatsAppService = clientStatsAppService;
        _schedulePremiseRepository = schedulePremiseRepository;
    }

    /// <summary>
    /// Creates PremisesCount premises named "Local 1", "Local 2" and so on, all with the given
    /// size, parking count and project. A count of 3 inserts Local 1 to Local 3, and a count of 0
    /// or less returns an empty list.
    /// </summary>
    public async Task<List<GetPremiseDto>> CreatePremisesAsync(CreatePremisesDto createPremisesDto)
    {
        var getPremiseDtos = new List<GetPremiseDto>();

        var premiseIndex = 1;
        while (premiseIndex <= createPremisesDto.PremisesCount)
        {
            var premiseDto = await Repository.InsertAsync(new Premise()
            {
                Name = "Local " + premiseIndex,
                NumberOfParking = createPremisesDto.NumberOfParking,
                Size = createPremisesDto.Size,
                ProjectId = createPremisesDto.ProjectId
            });

            getPremiseDtos.Add(ObjectMapper.Map<GetPremiseDto>(premiseDto));

            premiseIndex++;
        }

        return getPremiseDtos;
    }

    public async Task<List<GetPremiseDto>> GetPremisesByClient(Guid clientId)
    {
        // The projection runs in the query, so only these fields are set. TotalPrice and Payments
        // are cast to decimal for the DTO.
        var premises = await Repository
            .GetAll()
            .Include(s => s.Project)
            .Where(prem => prem.ClientId == clientId)
            .Select(s => new GetPremiseDto
            {
                Id = s.Id,
                Size = s.Size,
                Status = s.Status,
                ClientId = clientId,
                Name = s.Name,
                NumberOfParking = s.NumberOfParking,
                ProjectId = s.ProjectId,
                PaymentType = s.PaymentType,
                TotalPrice = (decimal)s.TotalPrice,
                Payments = (decimal)s.Payments,
                ProjectName = s.Project.Name
            })
            .ToListAsync();

        return premises;
    }

    /// <summary>
    /// Filters only by project id, not by status. Every premise of the project is returned, each
    /// with its own client id.
    /// </summary>
    public async Task<List<GetPremiseDto>> GetSolidPremisesByClient(Guid projectId)
    {
        var premises = await Repository
            .GetAll()
            .Include(s => s.Project)
            .Where(prem => prem.ProjectId == projectId)
            .Select(s => new GetPremiseDto
            {
                Id = s.Id,
                Size = s.Size,
                Status = s.Status,
                ClientId = s.ClientId,
                Name = s.Name,
                NumberOfParking = s.NumberOfParking,
                ProjectId = s.ProjectId,
                PaymentType = s.PaymentType,
                TotalPrice = (decimal)s.TotalPrice,
                Payments = (decimal)s.Payments,
                ProjectName = s.Project.Name
            })
            .ToListAsync();

        return premises;
    }

    public async Task<bool> CancelLocalAsync(GetPremiseDto input)
    {
        // Loaded with tracking so the changes below are saved. If the id is missing, premise is
        // null and the next line throws NullReferenceException.
        var premise = await Repository.GetAll().FirstOrDefaultAsync(s => s.Id == input.Id);
        // The paid amount and the client are read before the entity is cleared, because the
        // cashier entry needs them. Null payments count as 0.
        var paidAmount = (decimal)(premise.Payments ?? 0);
        var previousClientId = premise.ClientId;

        premise.Payments = 0;
        premise.PaymentType = null;
        premise.ClientId = null;
        // Payments is reset to 0, not null, and the status is set to Status.Avaliable.
        premise.Status = Status.Avaliable;
        Repository.Update(premise);

        // Records an advance expense for the former client with the amount the premise had
        // received. The project id comes from the input.
        await _cashierAppService.CreateAsync(new CreateCashierDto()
        {
            ProjectId = input.ProjectId,
            PropertyType = CashierPropertyType.Local,
            PropertyId = premise.Id,
            Date = DateTime.Now,
            EntityType = CashierEntityType.Client,
            EntityId = previousClientId,
            Amount = paidAmount,
            TransactionType = TransactionType.Expence,
            CashierType = CashierType.Avance
        });


        return true;
    }

    public void RemoveRange(List<EditPremiseDto> premises)
    {
        // The DTOs are mapped to new Premise instances, which the repository's RemoveRange then
        // removes.
        var premList = ObjectMapper.Map<List<Premise>>(premises);
        Repository.RemoveRange(premList);
    }

    public async Task<List<GetPremiseDto>> GetLocalByProjectId(Guid projectId)
    {
        // Loads each premise with its client, untracked, before mapping.
        var premises = await Repository
            .GetAll()
            .Include(s => s.Client)
            .AsNoTracking()
            .Where(s => s.ProjectId == projectId)
            .ToListAsync();
        return ObjectMapper.Map<List<GetPremiseDto>>(premises);
    }

    public async Task<bool> RemovedClientLocalByClientIdAsync(Guid clientId)
    {
        // Each premise of the client is detached from it, its status is set to the enum's default
        // value, and it is saved with its own update call.
        var premises = await Repository.GetAll().Where(s => s.ClientId == clientId).ToListAsync();
        foreach (var premise in premises)
        {
            premise.ClientId = null;
            premise.Status = default;
            await Repository.UpdateAsync(premise);
        }

        return true;
    }

    public async Task<bool> RemovedLocalByProjectId(Guid projectId)
    {
        var premises = await Repository.GetAll().Where(s => s.ProjectId == projectId).ToListAsync();
        foreach (var premise in premises)
        {
            // HardDeleteAsync removes each premise permanently instead of marking it as
            // soft-deleted.
            await Repository.HardDeleteAsync(premise);
        }

        return true;
    }

    public async Task UpdatePremiseStatusAsync(Guid id, Guid clientId, PaymentType paymentType, Status status)
    {
        // GetAsync throws when no premise has this id, so nothing is updated for a missing one.
        var localEntity = await Repository.GetAsync(id);
        localEntity.Status = status;
        localEntity.ClientId = clientId;
        localEntity.PaymentType = paymentType;

        await Repository.UpdateAsync(localEntity);
    }

    public async Task<List<SchedulePremiseDto>> GetSchedulePremiseListAsync(Guid premiseId)
    {
        var schedulePremise = await _schedulePremiseRepository.GetAllListAsync(s => s.PremiseId == premiseId);

        return ObjectMapper.Map<List<SchedulePremiseDto>>(schedulePremise);
    }

    public async Task<SchedulePremiseDto> CreateSchedulePremiseAsync(SchedulePremiseDto input, Guid projectId)
    {
        // Inserted and saved before the cashier step, so the schedule row is stored whether or not
        // a cashier entry follows.
        var schedulePremise =
            await _schedulePremiseRepository.InsertAsync(ObjectMapper.Map<SchedulePremise>(input));

        await CurrentUnitOfWork.SaveChangesAsync();

        // Only a line created with PaymentStatus.Pay produces a cashier income. Updating an
        // existing line never writes one.
        if (input.PaymentStatus == PaymentStatus.Pay)
            await CreateCashierAmount(input, projectId);

        return ObjectMapper.Map<SchedulePremiseDto>(schedulePremise);
    }

    public async Task<SchedulePremiseDto> UpdateSchedulePremiseAsync(SchedulePremiseDto input)
    {
        // The DTO is mapped to a new entity, updated by its id and saved at once.
        var schedulePremise =
            await _schedulePremiseRepository.UpdateAsync(ObjectMapper.Map<SchedulePremise>(input));

        await CurrentUnitOfWork.SaveChangesAsync();

        return ObjectMapper.Map<SchedulePremiseDto>(schedulePremise);
    }

    public async Task<bool> DeleteSchedulePremiseAsync(Guid schedulePremiseId)
    {
        await _schedulePremiseRepository.DeleteAsync(schedulePremiseId);
        await CurrentUnitOfWork.SaveChangesAsync();
        return true;
    }

    public async Task<bool> DeleteAllSchedulesByPremiseId(Guid premiseId)
    {
        // Deletes every schedule line of the premise by predicate and saves at once.
        await _schedulePremiseRepository.DeleteAsync(s => s.PremiseId == premiseId);
        await CurrentUnitOfWork.SaveChangesAsync();
        return true;
    }

    //private methods

    private async Task CreateCashierAmount(SchedulePremiseDto input, Guid? projectId)
    {
        // Builds an advance income for the client for the schedule amount, tagged as a local with
        // the premise id and the cheque reference. The unit of work is saved again after the
        // cashier call.
        var createCashierDto = new CreateCashierDto()
        {
            ProjectId = projectId,
            EntityType = CashierEntityType.Client,
            EntityId = input.ClientId,
            Date = DateTime.Now,
            Amount = input.Amount,
            CashierType = CashierType.Avance,
            TransactionType = TransactionType.Income,
            PropertyType = CashierPropertyType.Local,
            PropertyId = input.PremiseId,
            Reference = input.ChequeReference
        };

        await _cashierAppService.CreateAsync(createCashierDto);
        await UnitOfWorkManager.Current.SaveChangesAsync();
    }

    /// <summary>
    /// AutoMapper profile that maps Premise to GetPremiseDto by matching member names.
    /// </summary>
    public class MappingProfile : Profile
    {
        public MappingProfile()
        {
            CreateMap<Premise, GetPremiseDto>();
        }
    }
}
