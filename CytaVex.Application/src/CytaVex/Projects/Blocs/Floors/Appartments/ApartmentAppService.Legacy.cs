/*
 * Apartment service built on ABP's async CRUD base, adding lookups by client and by project and
 * the changes that assign, release, cancel or remove apartments. Cancellation works with the
 * cashier service: it records a cancel entry for the amount already paid, clears the buyer, saves,
 * and only then asks the schedule service to update its latest flags. Client lookups combine
 * Include chains over floor, bloc and project with schedule rows to derive next payment and
 * remaining amounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Abp.Domain.Entities;
using Abp.Domain.Repositories;
using Abp.EntityFrameworkCore.Repositories;
using Abp.Linq.Extensions;
using AutoMapper.Internal.Mappers;
using cytaVex.Cashiers;
using cytaVex.Cashiers.Dtos;
using cytaVex.Clients;
using cytaVex.Enums;
using cytaVex.Projects.Blocs.Floors.Appartments.Dtos;
using cytaVex.Projects.Dtos;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace cytaVex.Projects.Blocs.Floors.Appartments;

/// <summary>
/// The base class gets the entity, read DTO, key, paged request, create DTO and edit DTO types, and
/// supplies the standard CRUD operations.
/// </summary>
public class ApartmentAppService :
    AsyncCrudAppService<Apartment, GetApartmentDto, Guid, PagedApartmentResultRequestDto, CreateApartmentDto,EditApartmentDto>,
    IApartmentAppService
{
    private readonly ICashierAppService _cashierAppService;
    private readonly IScheduleApartmentAppService _scheduleApartmentAppService;
    public ApartmentAppService(
        IRepository<Apartment,Guid> repository, 
        ICashierAppService cashierAppService,  
        IClientStatsAppService clientStatsAppService, 
        IScheduleApartmentAppService scheduleApartmentAppService
        ) : base(repository)
    {
        _cashierAppService = cashierAppService;
        _scheduleApartmentAppService = scheduleApartmentAppService;
    }
    /// <summary>
    /// Applies the keyword as a substring match on the name and filters by client only when one is
    /// given. The total is counted before paging, so it covers every match, not just the page.
    /// </summary>
    public override async Task<PagedResultDto<GetApartmentDto>> GetAllAsync(PagedApartmentResultRequestDto input)
    {
        var appartments =  Repository.GetAll().Include(proj => proj.ApartmentType).Include(proj => proj.ApartmentFacade)
            .Include(proj => proj.Client)
            .WhereIf(
                !string.IsNullOrEmpty(input.Keyword),
                proj => proj.Name.Contains(input.Keyword)
            ).WhereIf(input.ClientId.HasValue, proj => proj.ClientId == input.ClientId);
        var count = appartments.Count();
        var result = appartments.PageBy(input).ToList();
        var mappedResult = ObjectMapper.Map<List<GetApartmentDto>>(result);
        return new PagedResultDto<GetApartmentDto>(count, mappedResult);
    }

    /// <summary>
    /// For each apartment of the client, sets the next payment from the schedule and replaces Price
    /// with the value returned by the cashier service, one awaited call per apartment.
    /// </summary>
    public async Task<List<GetApartmentDto>> GetClientApartmentsAsync(Guid clientId)
    {
        var result  = await Repository.GetAll()
            .Include(proj => proj.ScheduleApartment)
            .Include(proj => proj.Floor).ThenInclude(fl =>fl.Bloc).ThenInclude(fl => fl.Project)
            .Include(x=>x.Client)
            .Where(sp => sp.ClientId == clientId).ToListAsync();
        var data = ObjectMapper.Map<List<GetApartmentDto>>(result);
        foreach (var apartment in data)
        {
            // Picks the earliest unpaid row of the latest schedule: with unpaid rows due on the
            // 5th and the 20th, the 5th is used. When no such row exists, the mapped next-payment
            // values are left unchanged.
            var schedule = apartment.ScheduleApartment
                .Where(s => s.IsLatestSchedule && s.PaymentStatus == PaymentStatus.NotPaid)
                .OrderBy(s => s.PaymentDate)
                .Select(s=>new {s.PaymentDate,s.Amount})
                .FirstOrDefault();

            if (schedule != null)
            {
                apartment.NextPaymentDate = schedule.PaymentDate;
                apartment.NextPayment = schedule.Amount;
            }

            // Relies on the Floor, Bloc and Project chain loaded by the Include calls above.
            apartment.ProjectName = apartment.Floor.Bloc.Project.Name;
            apartment.Price = await _cashierAppService.GetPaymentByInputAsync(new InputCashPaymentDto()
            {
                ClientId = clientId,
                PaymentName = "Apartment",
                Id = apartment.Id
            });
        }

        return data;
    }

    /// <summary>
    /// Collects every apartment of the project across all its blocs and floors, with type and
    /// facade loaded.
    /// </summary>
    public async Task<List<GetApartmentDto>> GetClientApartmentsByProjectIdAsync(Guid projectId)
    {
        var result  = await Repository.GetAll()
            .Include(proj => proj.ScheduleApartment)
            .Include(proj => proj.Floor).ThenInclude(fl =>fl.Bloc).ThenInclude(fl => fl.Project)
            .Include(x=>x.Client)
            .Include(x=>x.ApartmentType)
            .Include(x=>x.ApartmentFacade)
            .Where(sp => sp.Floor.Bloc.ProjectId == projectId).ToListAsync();
        return ObjectMapper.Map<List<GetApartmentDto>>(result);
        
    }

    /// <summary>
    /// Read without tracking, with floor and bloc loaded for the mapped DTO.
    /// </summary>
    public async Task<GetApartmentDto> GetAppartmentByIdAsync(Guid Id)
    {
        var result  = await Repository.GetAll().AsNoTracking()
            .Include(s=>s.Floor).ThenInclude(s=>s.Bloc)
            .FirstOrDefaultAsync(s=>s.Id == Id);
        return ObjectMapper.Map<GetApartmentDto>(result);
    }

    /// <summary>
    /// Returns tracked entities rather than DTOs, with client, floor and bloc loaded.
    /// </summary>
    public async Task<List<Apartment>> GetApartmentByProjectIdAsync(Guid projectId)
    {
        var result  = await Repository.GetAll()
            .Include(s=>s.Client)
            .Include(s=>s.Floor).ThenInclude(s=>s.Bloc)
            .Where(x=>x.Floor.Bloc.ProjectId == projectId).ToListAsync();
        return result;
    }

    /// <summary>
    /// Only pending apartments that have a client in the project. RestOfPayment sums the latest
    /// schedule rows that are not paid: rows of 100 paid, 200 and 300 unpaid give 500. PaymentDate
    /// is the creation time written in day, month abbreviation and year form in the invariant
    /// culture.
    /// </summary>
    public async Task<List<ClientApartmentDto>> GetClientsApartmentByProjectIdAsync(Guid projectId)
    {
        var result = await Repository.GetAll()
            .AsNoTracking()
            .Include(s => s.Client)
            .Include(s => s.Floor).ThenInclude(s => s.Bloc)
            .Include(s => s.ScheduleApartment)
            .Where(s => s.ClientId != null && s.Floor.Bloc.ProjectId == projectId && s.Status ==Status.Pending)
            .Select(s => new ClientApartmentDto()
            {
                Name = s.Name,
                ClientName = s.Client.FullName,
                Price = s.Price,
                TotalAmount = s.Amount,
                Floor = s.Floor.Name,
                Bloc = s.Floor.Bloc.Name,
                Size = s.Size,
                ApartmentType = s.ApartmentType,
                ClientId = s.ClientId,
                ProjectId = s.Floor.Bloc.ProjectId,
                ApartmentId = s.Id,
                PaymentDate = s.CreationTime.ToString("dd MMM yyyy",System.Globalization.CultureInfo.InvariantCulture),
                IsSchedule = true,
                RestOfPayment = s.ScheduleApartment
                    .Where(s => s.IsLatestSchedule && s.PaymentStatus != PaymentStatus.Paid)
                    .Sum(s => s.Amount)
            })
            .ToListAsync();

        return result;
    }

    /// <summary>
    /// Releases every apartment of the client by clearing the client and setting the status to
    /// available; it always returns true.
    /// </summary>
    public async Task<bool> RemovedClientApartmentsByClientIdAsync (Guid clientId)
    {
        var result = await Repository.GetAll().Where(s => s.ClientId == clientId).ToListAsync();
        foreach (var x in result)
        {
            x.ClientId = null;
            x.Status = Status.Available;
            await Repository.UpdateAsync(x);
        }

        return true;
    }

    /// <summary>
    /// The cashier entry is created before ClientId is cleared because it takes EntityId from the
    /// apartment's client. Its amount is the sum of paid rows in the latest schedule, and the
    /// project id comes from the passed DTO's Floor.Bloc.
    /// </summary>
    public async Task<bool> CancelApartmentAsync(GetApartmentDto apartment)
    {
        var appartment = await Repository.GetAll().Include(s=>s.ScheduleApartment).FirstOrDefaultAsync(s=>s.Id == apartment.Id);
        await _cashierAppService.CreateAsync(new CreateCashierDto
        {
            ProjectId = apartment.Floor.Bloc.ProjectId,
            PropertyType = CashierPropertyType.Appartment,
            PropertyId = appartment.Id,
            Date = DateTime.Now,
            EntityType = CashierEntityType.CLIENT,
            EntityId = appartment.ClientId,
            Amount = appartment.ScheduleApartment
                .Where(s => s.IsLatestSchedule && s.PaymentStatus == PaymentStatus.Paid)
                .Select(s => s.Amount)
                .Sum(),
            TransactionType = TransactionType.CANCEL,
            CashierType = CashierType.External,
        }) ;
        appartment.PaymentType = null;
        appartment.ClientId = null;
        appartment.Status = Status.Canceled;
        
        await Repository.UpdateAsync(appartment);
        // Saves the canceled apartment before the schedule service updates its latest flags for
        // this apartment.
        await UnitOfWorkManager.Current.SaveChangesAsync();
        await _scheduleApartmentAppService.UpdateIsLatestStatusByAppartmentID(appartment.Id);
        return true;
    }

    /// <summary>
    /// Hard-deletes each apartment of the project one by one, and always returns true.
    /// </summary>
    public async Task<bool> RemovedApartmentsByProjectId(Guid projectId)
    {
        var apartment = await Repository.GetAll().Where(s => s.Floor.Bloc.ProjectId == projectId).ToListAsync();
        foreach (var x in apartment)
        {
            await Repository.HardDeleteAsync(x);
        }

        return true;
    }

    /// <summary>
    /// Maps the edit DTOs to entities and removes them as a range.
    /// </summary>
    public void RemoveRange(List<EditApartmentDto> appartments)
    {
        Repository.RemoveRange(ObjectMapper.Map<List<Apartment>>(appartments));
    }
    
    /// <summary>
    /// Loads the apartment by id, then sets the status, client and payment type together.
    /// </summary>
    public async Task UpdateApartmentStatusAsync(Guid id, Guid ClientId, PaymentType selectedPaymentType,Status status)
    {
        var existingApartment = Repository.Get(id);
        existingApartment.Status = status;
        existingApartment.ClientId = ClientId;
        existingApartment.PaymentType = selectedPaymentType;
        await Repository.UpdateAsync(existingApartment);
    }

}
