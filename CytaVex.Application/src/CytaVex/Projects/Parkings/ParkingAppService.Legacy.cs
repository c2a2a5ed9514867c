/*
 * Manages the parkings of a project on top of the generic async CRUD service: creation, lookups by
 * project, client or id, assignment to and release from clients, deletion, and each parking's
 * payment schedule. Sales and cancellations also reach the cashier through ICashierAppService. A
 * schedule line created as paid writes a final debit, and a cancellation writes a final credit.
 * Schedule methods save the unit of work at once, so the next step sees the change.
 */
namespace cytaVex.Projects.Parkings;

using Abp.Application.Services;
using Abp.Domain.Repositories;
using cytaVex.Cashiers;
using cytaVex.Cashiers.Dtos;
using cytaVex.Clients.Dtos;
using cytaVex.Enums;
using cytaVex.Projects.Parkings.Dtos;
using Microsoft.EntityFrameworkCore;

public class ParkingAppService : AsyncCrudAppService<Parking, GetParkingDto, Guid,
    PagedParkingResultRequestDto, CreateParkingDto, EditParkingDto>, IParkingAppService
{
    private readonly ICashierAppService _cashierAppService;
    private readonly IRepository<ScheduleParking, Guid> _scheduleParkingRepository;

    public ParkingAppService(IRepository<Parking, Guid> repository, ICashierAppService cashierAppService,
        IRepository<ScheduleParking, Guid> scheduleParkingRepository) : base(repository)
    {
        _cashierAppService = cashierAppService;
        _scheduleParkingRepository = scheduleParkingRepository;
    }

    /// <summary>
    /// Always inserts exactly one parking, named "Parking ", for the given project, and returns it
    /// as a one-element list.
    /// </summary>
    public async Task<List<GetParkingDto>> CreateParkingsAsync(CreateParkingDto createparkingDto)
    {
        var getParkingDtos = new List<GetParkingDto>();
        var parkings = await Repository.InsertAsync(new Parking
        {
            Name = "Parking " ,
            ProjectId = createparkingDto.ProjectId
            
        });
        getParkingDtos.Add(ObjectMapper.Map<GetParkingDto>(parkings));

        return getParkingDtos;
    }

    public async Task<List<GetParkingDto>> GetAllParkingByProjectAsync(Guid projectId)
    {
        var getParkingDtos = new List<GetParkingDto>();
        var parkings = await Repository.GetAll().AsNoTracking()
            .Where(s => s.ProjectId == projectId).ToListAsync();
        getParkingDtos.AddRange(ObjectMapper.Map<List<GetParkingDto>>(parkings));

        return getParkingDtos;
    }

    public async Task<List<GetParkingDto>> GetParkingByProjectIdAsync(Guid projectId)
    {
        // Loads the client of each parking before mapping, which GetAllParkingByProjectAsync does
        // not do.
        var parkings = await Repository.GetAll().AsNoTracking().Include(s => s.Client)
            .Where(s => s.ProjectId == projectId).ToListAsync();

        return ObjectMapper.Map<List<GetParkingDto>>(parkings);
    }

    public async Task<List<GetParkingDto>> GetSolidParkingByProjectIdAsync(Guid projectId)
    {
        // Same as GetParkingByProjectIdAsync, but keeps only parkings whose status is
        // Status.Solid.
        var parkings = await Repository.GetAll().AsNoTracking().Include(s => s.Client)
            .Where(s => s.ProjectId == projectId && s.Status == Status.Solid).ToListAsync();

        return ObjectMapper.Map<List<GetParkingDto>>(parkings);
    }

    public async Task<List<GetParkingDto>> GetParkingByClientIdAsync(Guid clientId)
    {
        // The projection runs inside the query, so only these fields are filled. ProjectName is
        // read from the joined project without loading the whole project.
        var parkingList = await Repository.GetAll().AsNoTracking().Where(s => s.ClientId == clientId).Select(s =>
            new GetParkingDto
            {
                Id = s.Id,
                Status = s.Status,
                ClientId = clientId,
                Name = s.Name,
                PaymentType = s.PaymentType,
                ProjectId = s.ProjectId,
                ProjectName = s.Project.Name,
                Payments = s.Payments,
            }).ToListAsync();

        return parkingList;
    }

    public async Task<GetParkingDto> GetParkingByIdAsync(Guid Id)
    {
        var parking = await Repository.GetAll().AsNoTracking().Where(s => s.Id == Id).FirstOrDefaultAsync();
        return ObjectMapper.Map<GetParkingDto>(parking);
    }

    public async Task<bool> CancelParkingAsync(GetParkingDto input)
    {
        // Loaded with tracking because the entity is changed. If the id is missing, parking is
        // null and the next line throws NullReferenceException.
        var parking = await Repository.GetAll().FirstOrDefaultAsync(s => s.Id == input.Id);
        parking.Payments = null;
        parking.PaymentType = null;
        parking.Status = Status.Avalible;
        parking.ClientId = null;
        Repository.Update(parking);
        // The amount and client for the cashier entry come from the input DTO, because the
        // entity's payments and client were already cleared above. The entry is recorded as a
        // final credit.
        await _cashierAppService.CreateAsync(new CreateCashierDto
        {
            ProjectId = input.ProjectId,
            PropertyType = CashierPropertyType.Parking,
            PropertyId = parking.Id,
            Date = DateTime.Now,
            EntityType = CashierEntityType.Client,
            EntityId = input.ClientId,
            Amount = input.Payments,
            TransactionType = TransactionType.Credit,
            CashierType = CashierType.Final
        });
        return true;
    }

    public async Task<bool> RemovedClientParkingByClientIdAsync(Guid clientId)
    {
        // Each parking of the client is detached from it, its status is set to the enum's default
        // value, and it is saved with its own update call.
        var parkings = await Repository.GetAll().Where(s => s.ClientId == clientId).ToListAsync();
        foreach (var item in parkings)
        {
            item.ClientId = null;
            item.Status = default(Status);
            await Repository.UpdateAsync(item);
        }

        return true;
    }

    public async Task<bool> RemovedParkingByProjectId(Guid projectId)
    {
        var parkings = await Repository.GetAll().Where(s => s.ProjectId == projectId).ToListAsync();
        foreach (var item in parkings)
        {
            // HardDeleteAsync removes rows permanently instead of marking them as soft-deleted.
            await Repository.HardDeleteAsync(item);
        }

        return true;
    }

    public void RemoveRange(List<EditParkingDto> parking)
    {
        foreach (var item in parking)
        {
            // Deletes by the DTO id only and ignores the other DTO fields.
            Repository.HardDelete(s => s.Id == item.Id);
        }
    }

    public async Task UpdateParkingStatusAsync(Guid id, Guid clientId, PaymentType paymentType, Status status)
    {
        // GetAsync throws when the id does not exist, so no update is attempted for a missing
        // parking.
        var parking = await Repository.GetAsync(id);
        parking.Status = status;
        parking.ClientId = clientId;
        parking.PaymentType = paymentType;

        await Repository.UpdateAsync(parking);
    }

    public async Task<List<ScheduleParkingDto>> GetScheduleParkingListAsync(Guid parkingId)
    {
        var result = await _scheduleParkingRepository.GetAllListAsync(s => s.ParkingId == parkingId);
        return ObjectMapper.Map<List<ScheduleParkingDto>>(result);
    }

    public async Task<ScheduleParkingDto> CreateScheduleParkingAsync(ScheduleParkingDto input,
        Guid projectId)
    {
        // Saved right after the insert, before any cashier entry is written. The returned DTO is
        // mapped from this inserted entity.
        var apartmentId = await _scheduleParkingRepository.InsertAsync(ObjectMapper.Map<ScheduleParking>(input));
        await CurrentUnitOfWork.SaveChangesAsync();

        // Only a line created as Paid produces a cashier debit. UpdateScheduleParkingAsync never
        // writes one.
        if (input.PaymentStatus == PaymentStatus.Paid)
        {
            await CreateCashierAmount(input, projectId);
        }

        return ObjectMapper.Map<ScheduleParkingDto>(apartmentId);
    }

    public async Task<ScheduleParkingDto> UpdateScheduleParkingAsync(ScheduleParkingDto input)
    {
        // The DTO is mapped to a new entity, updated by its id and saved at once.
        var scheduleParking = await _scheduleParkingRepository.UpdateAsync(ObjectMapper.Map<ScheduleParking>(input));
        await CurrentUnitOfWork.SaveChangesAsync();
        return ObjectMapper.Map<ScheduleParkingDto>(scheduleParking);
    }


    public async Task<bool> DeleteScheduleParkingAsync(Guid scheduleParkingId)
    {
        await _scheduleParkingRepository.DeleteAsync(scheduleParkingId);
        await CurrentUnitOfWork.SaveChangesAsync();
        return true;
    }

    public async Task<bool> DeleteAllSchedulesByParkingId(Guid parkingId)
    {
        // Deletes every schedule line of the parking in one predicate call and saves at once.
        await _scheduleParkingRepository.DeleteAsync(s => s.ParkingId == parkingId);
        await CurrentUnitOfWork.SaveChangesAsync();
        return true;
    }

    /// <summary>
    /// Builds a final debit for the client for the schedule amount, tagged with the parking id and
    /// the cheque reference, and saves the unit of work again afterwards.
    /// </summary>
    private async Task CreateCashierAmount(ScheduleParkingDto input, Guid? projectId)
    {
        var createAmount = new CreateCashierDto
        {
            ProjectId = projectId,
            EntityType = CashierEntityType.Client,
            EntityId = input.ClientId,
            Date = DateTime.Now,
            Amount = input.Amount,
            CashierType = CashierType.Final,
            TransactionType = TransactionType.Debit,
            PropertyType = CashierPropertyType.Parking,
            PropertyId = input.ParkingId,
            Reference = input.ChequeReference
        };
        await _cashierAppService.CreateAsync(createAmount);
        await UnitOfWorkManager.Current.SaveChangesAsync();
    }
}
