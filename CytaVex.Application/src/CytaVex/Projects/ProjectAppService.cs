/*
 * Provides the application service for Project entities on top of a generic CRUD base, adding
 * listing, filtering, statistics and count queries. Create mapping clears apartment reference
 * prices. Updates load the tracked project with all its children, map the flat columns, then
 * reconcile existing premises, parkings, blocs, floors and apartments by Id before one repository
 * update and commit. Deletion first detaches the project's calendars through the agenda service.
 * Client cleanup and the deletion check call the injected sibling services. Stats rows are written
 * through their own repository but read through the project's ProjectStats navigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CytaVex.Cashiers;
using CytaVex.Clients.Dtos;
using CytaVex.Domain;
using CytaVex.Enums;
using CytaVex.Lists;
using CytaVex.Projects.Blocs;
using CytaVex.Projects.Dtos;
using CytaVex.Projects.Premises;
using CytaVex.Projects.Blocs.Floors;
using CytaVex.Projects.Blocs.Floors.Appartments;
using CytaVex.Projects.Parkings;
using CytaVex.Suppliers.SupplierProjects;
using CytaVex.Repositories.Projects.Dto;
using CytaVex.Agendas;
using Mapster;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Projects;

/// <summary>
/// Generic arguments fix the entity as Project, reads as GetProjectDto, keys as Guid, and creates
/// and edits as CreateProjectDto and EditProjectDto.
/// </summary>
public class ProjectAppService : CrudAppServiceBase<Project, GetProjectDto, Guid, CreateProjectDto, EditProjectDto>,
    IProjectAppService
{
    /// <summary>
    /// The apartment, cashier, parking and premise services are used only by
    /// RemovedClientAllSettingsAsync, to clear one client's assignments.
    /// </summary>
    private readonly IApartmentAppService _apartmentAppService;
    private readonly ICashierAppService _cashierAppService;
    private readonly IParkingAppService _parkingAppService;
    private readonly IPremiseAppService _premiseAppService;
    /// <summary>
    /// Consulted only by CheckIfProjectCanBeDeleted, for the supplier links of a project.
    /// </summary>
    private readonly ISupplierProjectAppService _supplierProjectAppService;
    /// <summary>
    /// Used for inserting and updating stats rows; GetProjectStatsAsync reads stats through the
    /// project instead.
    /// </summary>
    private readonly IRepository<ProjectStats, Guid> _projectStatsRepository;
    /// <summary>
    /// Used only in DeleteAsync, to unlink the project's calendars before the base delete.
    /// </summary>
    private readonly IAgendaAppService _agendas;

    public ProjectAppService(IRepository<Project, Guid> repository,
        IRepository<ProjectStats, Guid> projectStatsRepository,
        IPremiseAppService premiseAppService,
        ICashierAppService cashierAppService,
        IParkingAppService parkingAppService,
        IApartmentAppService apartmentAppService,
        ISupplierProjectAppService supplierProjectAppService,
        IAgendaAppService agendas,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser, ICurrentCompany currentCompany) : base(repository, unitOfWork, currentUser,
        currentCompany)
    {
        _projectStatsRepository = projectStatsRepository;
        _cashierAppService = cashierAppService;
        _parkingAppService = parkingAppService;
        _premiseAppService = premiseAppService;
        _apartmentAppService = apartmentAppService;
        _supplierProjectAppService = supplierProjectAppService;
        _agendas = agendas;
    }

    /// <summary>
    /// Each missing Blocs, Floors or Apartments collection is treated as empty, so a project
    /// created without blocs or floors maps without error.
    /// </summary>
    protected override Project MapToEntity(CreateProjectDto createInput)
    {
        // The base does the DTO-to-entity mapping; the loop below then edits the mapped graph
        // before it is returned for insertion.
        var project = base.MapToEntity(createInput);

        // Apartment reference prices are left unset when a project is created.
        foreach (var apartment in (project.Blocs ?? new List<Bloc>()).SelectMany(bloc => bloc.Floors ?? new List<Floor>())
                     .SelectMany(floor => floor.Apartments ?? new List<Apartment>()))
        {
            apartment.ReferencePrice = null;
        }

        return project;
    }

    // Override UpdateAsync to support editing nested children (premises/parkings/bloc-apartments).
    public override async Task UpdateAsync(EditProjectDto input)
    {
        // The project is loaded tracked, without AsNoTracking, and with its full child graph, so
        // ApplyEditedChildren can find each child by Id and the repository update sees every
        // change; an unknown Id throws AppException.
        var project = await Repository.GetAll()
            .Include(p => p.Premises)
            .Include(p => p.Parkings)
            .Include(p => p.Blocs)
            .ThenInclude(b => b.Floors)
            .ThenInclude(f => f.Apartments)
            .FirstOrDefaultAsync(p => p.Id == input.Id)
            ?? throw new AppException("ThePromotionNoLongerExists");

        // Apply flat project columns first; children are reconciled below by Id.
        ObjectMapper.Map<EditProjectDto, Project>(input, project);

        // Arm optimistic concurrency from the client's token.
        if (input.RowVersion != null)
        {
            // A null token leaves the row version as loaded; this must happen before the update
            // and commit below for the client's token to take part in them.
            Repository.SetOriginalRowVersion(project, input.RowVersion);
        }

        // Runs after the flat mapping, so values written to children here are the last ones
        // applied before saving.
        ApplyEditedChildren(project, input);

        await Repository.UpdateAsync(project);
        // The repository update and the commit both finish before the method returns.
        await CommitAsync();
    }

    /// <summary>
    /// Only children that already exist and whose Id matches a DTO entry are changed; DTO entries
    /// without a match are ignored and stored children missing from the DTO are kept, so nothing is
    /// added or removed here. Blocs and floors take every mapped value, while premises, parkings
    /// and apartments restore their stored ReferencePrice and NegociationPercentage after mapping,
    /// so an edit cannot change those two fields.
    /// </summary>
    private void ApplyEditedChildren(Project project, EditProjectDto input)
    {
        foreach (var premiseDto in input.Premises ?? new List<Premises.Dtos.EditPremiseDto>())
        {
            // A null Premises collection yields null here, so the DTO entry is skipped.
            var premise = project.Premises?.FirstOrDefault(p => p.Id == premiseDto.Id);
            if (premise is not null)
            {
                // Keep the stored reference price and negotiation percentage.
                var keptReferencePrice = premise.ReferencePrice;
                var keptNegotiation = premise.NegociationPercentage;
                ObjectMapper.Map(premiseDto, premise);
                premise.ReferencePrice = keptReferencePrice;
                premise.NegociationPercentage = keptNegotiation;
            }
        }

        foreach (var parkingDto in input.Parkings ?? new List<Parkings.Dtos.EditParkingDto>())
        {
            var parking = project.Parkings?.FirstOrDefault(p => p.Id == parkingDto.Id);
            if (parking is not null)
            {
                // Same rule as for premises: the two pricing fields survive the mapping unchanged.
                var keptReferencePrice = parking.ReferencePrice;
                var keptNegotiation = parking.NegociationPercentage;
                ObjectMapper.Map(parkingDto, parking);
                parking.ReferencePrice = keptReferencePrice;
                parking.NegociationPercentage = keptNegotiation;
            }
        }

        foreach (var blocDto in input.Blocs ?? new List<Blocs.Dtos.EditBlocDto>())
        {
            var bloc = project.Blocs?.FirstOrDefault(b => b.Id == blocDto.Id);
            // An unmatched bloc skips its whole subtree, so its floors and apartments are not
            // looked at even if their Ids would match.
            if (bloc is null) continue;

            ObjectMapper.Map(blocDto, bloc);

            foreach (var floorDto in blocDto.Floors ?? new List<Blocs.Floors.Dtos.EditFloorDto>())
            {
                var floor = bloc.Floors?.FirstOrDefault(f => f.Id == floorDto.Id);
                // Likewise an unmatched floor skips all apartment entries under it.
                if (floor is null) continue;

                ObjectMapper.Map(floorDto, floor);

                foreach (var apartmentDto in floorDto.Apartments ?? new List<Blocs.Floors.Appartments.Dtos.EditApartmentDto>())
                {
                    var apartment = floor.Apartments?.FirstOrDefault(a => a.Id == apartmentDto.Id);
                    if (apartment is not null)
                    {
                        // Apartments follow the same preservation rule as premises and parkings.
                        var keptReferencePrice = apartment.ReferencePrice;
                        var keptNegotiation = apartment.NegociationPercentage;
                        ObjectMapper.Map(apartmentDto, apartment);
                        apartment.ReferencePrice = keptReferencePrice;
                        apartment.NegociationPercentage = keptNegotiation;
                    }
                }
            }
        }
    }

    public override async Task DeleteAsync(Guid id)
    {
        // An untracked read, used only to get the Name that the agenda unlink needs; when no
        // project has this Id the unlink is skipped and the base delete still runs.
        var project = await Repository.GetAll().AsNoTracking()
            .FirstOrDefaultAsync(p => p.Id == id);
        if (project != null)
        {
            // Detach the project's calendars before deleting it.
            await _agendas.UnlinkCarrierAsync(id, project.Name);
        }

        await base.DeleteAsync(id);
    }

    public async Task<List<SelectItemDto>> GetShortProjectListAsync()
    {
        // Drafts are excluded and only Id and Name are projected in the database; the name sort
        // then happens in memory.
        var projectList = await Repository.GetAll().AsNoTracking()
            .Where(x => !x.IsDraft)
            .Select(s => new SelectItemDto()
            {
                Id = s.Id,
                Name = s.Name
            })
            .ToListAsync();

        return projectList.OrderBy(s => s.Name).ToList();
    }

    public async Task<decimal> GetTotalCostOfProjectByIdAsync(Guid projectId)
    {
        // Sums Size times Price over every apartment of the project in the database, casting Size
        // to decimal first; for example apartments of 80 at 1500 and 100 at 2000 give 120000 +
        // 200000 = 320000.
        var total = await Repository.GetAll().AsNoTracking()
            .Where(s => s.Id == projectId)
            .SelectMany(project => project.Blocs)
            .SelectMany(bloc => bloc.Floors)
            .SelectMany(floor => floor.Apartments)
            .SumAsync(apartment => (decimal)apartment.Size * apartment.Price);

        // Any total that is zero or below comes back as 0.
        return total > 0 ? Convert.ToDecimal(total) : 0;
    }

    public async Task<PagedResultDto<GetAllProjectsDto>> GetAllProjectsAsync(GetAllProjectsInputDto input)
    {
        // Drafts and non-drafts are listed separately, chosen by input.IsDraft; stats are included
        // because the DTO columns and several sort keys read them.
        var query = Repository.GetAll().AsNoTracking()
            .Include(x => x.ProjectStats)
            .Where(s => s.IsDraft == input.IsDraft);

        if (!string.IsNullOrWhiteSpace(input.Keyword))
        {
            // The trimmed keyword matches the name, or the address when it is not null.
            var keyword = input.Keyword.Trim();
            query = query.Where(p => p.Name.Contains(keyword) || (p.Address != null && p.Address.Contains(keyword)));
        }

        // The count is taken on the filtered query before sorting and paging, so it reports every
        // match, not just the returned page.
        var totalCount = await query.CountAsync();
        var sortedQuery = Order.Apply(query, input);

        // With SkipCount 20 and MaxResultCount 10, the page holds items 21 to 30 of the sorted
        // set.
        var results = await sortedQuery
            .Skip(input.SkipCount)
            .Take(input.MaxResultCount)
            .ToListAsync();

        // Built in memory after loading; a project without a stats row shows zero for blocs,
        // totals, cost and progress.
        var items = results.Select(p => new GetAllProjectsDto
        {
            Id = p.Id,
            Name = p.Name,
            Address = p.Address,
            BlocksQty = p.ProjectStats?.BlocCount ?? 0,
            OverAllTotal = p.ProjectStats?.TotalPayment ?? 0,
            IsDraft = p.IsDraft,
            TotalCost = p.ProjectStats?.TotalPrice ?? 0,
            Progress = p.ProjectStats?.PrograssBar ?? 0,
            CurrentProjectStatus = p.CurrentProjectStatus
        }).ToList();

        return new PagedResultDto<GetAllProjectsDto>(totalCount, items);
    }

    /// <summary>
    /// Named sort keys map to project columns and to values read through ProjectStats; Order.Apply
    /// picks among them from the input in GetAllProjectsAsync.
    /// </summary>
    private static readonly SortKeyMap<Project> Order = SortKeyMap<Project>
        .KeyedBy("Newest", project => project.Id).DescendingByDefault()
        .Add("Newest", project => project.CreationTime)
        .Add("Name", project => project.Name)
        .Add("NumberOfBlocs", project => project.ProjectStats.BlocCount)
        .Add("Total", project => project.ProjectStats.TotalPayment)
        .Add("Status", project => project.CurrentProjectStatus)
        .Add("Progress", project => project.ProjectStats.PrograssBar);

    /// <summary>
    /// Non-draft projects only, with no related data loaded, so the DTOs carry just the project's
    /// own columns.
    /// </summary>
    public async Task<List<GetProjectDto>> GetAllProjectsWithNoIncludeAsync()
    {
        var projects = await Repository.GetAll().AsNoTracking()
            .Where(p => p.IsDraft == false)
            .ToListAsync();

        return ObjectMapper.Map<List<GetProjectDto>>(projects);
    }

    /// <summary>
    /// Bloc names are deduplicated in the database across every project, drafts included.
    /// </summary>
    public async Task<List<string>> GetAllBlocsDistinctByName()
    {
        return await Repository.GetAll().AsNoTracking()
            .Include(p => p.Blocs)
            .SelectMany(p => p.Blocs)
            .Select(b => b.Name)
            .Distinct()
            .ToListAsync();
    }

    /// <summary>
    /// Same as for blocs, over the floors of every bloc of every project.
    /// </summary>
    public async Task<List<string>> GetAllFloorsDistinctByName()
    {
        return await Repository.GetAll().AsNoTracking()
            .Include(p => p.Blocs).ThenInclude(b => b.Floors)
            .SelectMany(p => p.Blocs.SelectMany(b => b.Floors))
            .Select(f => f.Name)
            .Distinct()
            .ToListAsync();
    }

    /// <summary>
    /// Works in two stages: the database picks projects by Id, size and price and loads the unit
    /// kinds requested, then the loaded unit lists are trimmed in memory by names, clients,
    /// statuses, modes, facades, types, size and price. Every empty filter list means no
    /// restriction on that field.
    /// </summary>
    public async Task<List<GetProjectDto>> GetAllProjectsWithFilters(AdvancedProjectSearchFilter filter)
    {
        var query = Repository.GetAll().AsNoTracking();

        if (filter.ProjectIds.Count > 0)
        {
            query = query.Where(p => filter.ProjectIds.Contains(p.Id));
        }

        // With EntityTypes holding only Parking, apartments and premises are neither loaded nor
        // filtered.
        bool includeApartments = filter.EntityTypes.Contains(ProjectEntityType.Apartment);
        bool includePremises = filter.EntityTypes.Contains(ProjectEntityType.Premise);
        bool includeParkings = filter.EntityTypes.Contains(ProjectEntityType.Parking);

        // Default: include all if none specified
        if (filter.EntityTypes.Count == 0)
        {
            includeApartments = includePremises = includeParkings = true;
        }

        // If searching for apartments, we must include their nested junction tables
        if (includeApartments)
        {
            // Each ThenInclude path loads one branch, so the apartment path is written twice: once
            // for the schedule and its cashier, once for the modes.
            query = query
                .Include(p => p.Blocs)
                .ThenInclude(b => b.Floors)
                .ThenInclude(f => f.Apartments)
                .ThenInclude(a => a.ScheduleApartment)
                .ThenInclude(s => s.Cashier)
                .Include(p => p.Blocs)
                .ThenInclude(b => b.Floors)
                .ThenInclude(f => f.Apartments)
                .ThenInclude(a => a.ApartmentModes);
        }

        if (includePremises)
        {
            query = query
                .Include(p => p.Premises)
                .ThenInclude(p => p.SchedulePremises)
                .ThenInclude(s => s.Cashier);
        }

        if (includeParkings)
        {
            query = query
                .Include(p => p.Parkings)
                .ThenInclude(p => p.ScheduleParkings)
                .ThenInclude(s => s.Cashier);
        }

        // Size and price filters run in the database
        if (includeApartments || includePremises)
        {
            // Bounds apply only when at least one is positive and Max is not below Min; Min 50
            // with Max 0 fails the second test, so no size filtering happens here or in memory. A
            // project is kept when any of its apartments or premises fits the range.
            if (filter.MinSize > 0 || filter.MaxSize > 0)
            {
                if (filter.MaxSize >= filter.MinSize)
                {
                    query = query.Where(p =>
                        p.Blocs.Any(b => b.Floors.Any(f => f.Apartments.Any(a => a.Size >= filter.MinSize && a.Size <= filter.MaxSize))) ||
                        p.Premises.Any(l => l.Size >= (double)filter.MinSize && l.Size <= (double)filter.MaxSize)
                    );
                }
            }
        }

        if (includeApartments)
        {
            if (filter.MinPrice > 0 || filter.MaxPrice > 0)
            {
                if (filter.MaxPrice >= filter.MinPrice)
                {
                    // Price bounds follow the same rule but look at apartments only.
                    query = query.Where(p => p.Blocs.Any(b => b.Floors.Any(f => f.Apartments.Any(a => a.Price >= filter.MinPrice && a.Price <= filter.MaxPrice))));
                }
            }
        }

        var results = await query.ToListAsync();
        // The size and price bounds, as the database filters read them, also trim the units.
        var bySize = (filter.MinSize > 0 || filter.MaxSize > 0) && filter.MaxSize >= filter.MinSize;
        // Min 0 with Max 200000 gives byPrice true and keeps apartments priced 0 to 200000.
        var byPrice = (filter.MinPrice > 0 || filter.MaxPrice > 0) && filter.MaxPrice >= filter.MinPrice;

        // Execute in-memory inner post-filters
        foreach (var p in results)
        {
            if (includeApartments)
            {
                // Blocs and then floors are cut by name before their apartments are filtered.
                p.Blocs = p.Blocs.Where(b => filter.BlocNames.Count == 0 || filter.BlocNames.Contains(b.Name)).ToList();
                foreach (var b in p.Blocs)
                {
                    b.Floors = b.Floors.Where(f => filter.FloorNames.Count == 0 || filter.FloorNames.Contains(f.Name)).ToList();
                    foreach (var f in b.Floors)
                    {
                        // When ClientIds is given, units without a client are dropped; an
                        // apartment passes the mode filter when any of its ModeIds is in the list.
                        f.Apartments = f.Apartments
                            .Where(a => filter.ClientIds.Count == 0 || (a.ClientId.HasValue && filter.ClientIds.Contains(a.ClientId.Value)))
                            .Where(a => filter.StatusTypes.Count == 0 || filter.StatusTypes.Contains(a.Status))
                            .Where(a => filter.StatusTypes.Count == 0 || filter.StatusTypes.Contains(a.Status))
                            .Where(a => filter.ApartmentModeIds.Count == 0 || (a.ApartmentModes != null && a.ApartmentModes.Count > 0 && a.ApartmentModes.Select(am => am.ModeId).Any(mode => filter.ApartmentModeIds.Contains(mode))))
                            .Where(a => filter.ApartmentFacadeIds.Count == 0 || (a.ApartmentFacadeId.HasValue && filter.ApartmentFacadeIds.Contains(a.ApartmentFacadeId.Value)))
                            .Where(a => filter.ApartmentTypeIds.Count == 0 || (a.ApartmentTypeId.HasValue && filter.ApartmentTypeIds.Contains(a.ApartmentTypeId.Value)))
                            .Where(a => !bySize || (a.Size >= filter.MinSize && a.Size <= filter.MaxSize))
                            .Where(a => !byPrice || (a.Price >= filter.MinPrice && a.Price <= filter.MaxPrice))
                            .ToList();
                    }
                }
            }

            if (includePremises)
            {
                // Premises are trimmed by client, status and size, but not by price.
                p.Premises = p.Premises
                    .Where(pr => filter.ClientIds.Count == 0 || (pr.ClientId.HasValue && filter.ClientIds.Contains(pr.ClientId.Value)))
                    .Where(l => filter.StatusTypes.Count == 0 || filter.StatusTypes.Contains(l.Status))
                    .Where(l => !bySize || (l.Size >= filter.MinSize && l.Size <= filter.MaxSize))
                    .ToList();
            }

            if (includeParkings)
            {
                // Parkings are trimmed only by client and status.
                p.Parkings = p.Parkings
                    .Where(pk => filter.ClientIds.Count == 0 || (pk.ClientId.HasValue && filter.ClientIds.Contains(pk.ClientId.Value)))
                    .Where(pk => filter.StatusTypes.Count == 0 || filter.StatusTypes.Contains(pk.Status))
                    .ToList();
            }
        }

        return results.Select(p => ObjectMapper.Map<GetProjectDto>(p)).ToList();
    }

    public async Task<List<GetAllProjectsDto>> GetSupplierProjectsAsync(Guid supplierId)
    {
        // Projects are matched through their Suppliers links, drafts included; unlike
        // GetAllProjectsAsync, CurrentProjectStatus is left unset in these DTOs.
        var projects = await Repository.GetAll().AsNoTracking()
            .Include(x => x.ProjectStats)
            .Include(sup => sup.Suppliers)
            .Where(sp => sp.Suppliers.Any(proj => proj.SupplierId == supplierId))
            .ToListAsync();

        return projects
            .Select(p => new GetAllProjectsDto
            {
                Id = p.Id,
                Name = p.Name,
                Address = p.Address,
                BlocksQty = p.ProjectStats?.BlocCount ?? 0,
                OverAllTotal = p.ProjectStats?.TotalPayment ?? 0,
                IsDraft = p.IsDraft,
                TotalCost = p.ProjectStats?.TotalPrice ?? 0,
                Progress = p.ProjectStats?.PrograssBar ?? 0
            })
            .ToList();
    }

    public async Task<PagedResultDto<GetAllProjectsDto>> GetAllDraftedProjects()
    {
        // Every draft is returned newest first without paging, so totalCount always equals the
        // number of items.
        var query = Repository.GetAll().AsNoTracking().Include(x => x.ProjectStats)
            .Where(s => s.IsDraft == true);

        var totalCount = await query.CountAsync();

        var result = await query
            .Include(s => s.ProjectStats)
            .OrderByDescending(s => s.CreationTime)
            .ToListAsync();

        var items = result.Select(p => new GetAllProjectsDto
        {
            Id = p.Id,
            Name = p.Name,
            Address = p.Address,
            BlocksQty = p.ProjectStats?.BlocCount ?? 0,
            OverAllTotal = p.ProjectStats?.TotalPayment ?? 0,
            IsDraft = p.IsDraft,
            TotalCost = p.ProjectStats?.TotalPrice ?? 0,
            Progress = p.ProjectStats?.PrograssBar ?? 0
        }).ToList();

        return new PagedResultDto<GetAllProjectsDto>(totalCount, items);
    }

    public class MappingProfile : IRegister
    {
        public void Register(TypeAdapterConfig config)
        {
            // Registers the Project to GetAllProjectsDto mapping with Mapster's default
            // conventions.
            config.NewConfig<Project, GetAllProjectsDto>();
        }
    }

    /// <summary>
    /// Clears the client from parkings, cashier records, premises and apartments in that order,
    /// awaiting each; an exception from one call stops the rest, and true is returned only after
    /// all four finish.
    /// </summary>
    public async Task<bool> RemovedClientAllSettingsAsync(Guid clientId)
    {
        await _parkingAppService.RemovedClientParkingByClientIdAsync(clientId);
        await _cashierAppService.RemovedClientCashByClientIdAsync(clientId);
        await _premiseAppService.RemovedClientLocalByClientIdAsync(clientId);
        await _apartmentAppService.RemovedClientApartmentsByClientIdAsync(clientId);
        return true;
    }

    public async Task<ProjectStatsDto> CreateProjectStatsAsync(ProjectStatsDto dto)
    {
        // The stats entity is built from the DTO and inserted; the inserted entity is mapped back
        // for the caller.
        var projectStats = ObjectMapper.Map<ProjectStats>(dto);
        var result = await _projectStatsRepository.InsertAsync(projectStats);
        return ObjectMapper.Map<ProjectStatsDto>(result);
    }

    public async Task<ProjectStatsDto> UpdateProjectStatsAsync(Guid id, ProjectStatsDto projectStatsDto)
    {
        // The entity is built from the DTO alone, so the row updated is the one whose key the DTO
        // carries.
        var projectStats = ObjectMapper.Map<ProjectStats>(projectStatsDto);
        var project = await _projectStatsRepository.UpdateAsync(projectStats);
        return ObjectMapper.Map<ProjectStatsDto>(project);
    }

    public async Task<ProjectStatsDto> GetProjectStatsAsync(Guid id)
    {
        // Stats are reached through the project, so the Id given is a project Id, not a stats Id.
        var project = await Repository.GetAll().AsNoTracking()
            .Include(x => x.ProjectStats)
            .FirstOrDefaultAsync(x => x.Id == id);

        return ObjectMapper.Map<ProjectStatsDto>(project.ProjectStats);
    }

    public async Task<double> GetProjectsCount()
    {
        // Counts every project, drafts included, returned as a double.
        return await Repository.CountAsync();
    }

    public async Task<double> GetProjectsCount(DateTime createdBefore)
    {
        // The bound is exclusive: a project created exactly at createdBefore is not counted.
        return await Repository.GetAll().AsNoTracking()
            .CountAsync(p => p.CreationTime < createdBefore);
    }

    public async Task<double> GetActiveDealsCount()
    {
        // Booked and Sold apartments across all projects, drafts included.
        return await ApartmentsQuery()
            .CountAsync(a => a.Status == Status.Booked || a.Status == Status.Sold);
    }

    // Apartment stock of one promotion: Available / Booked / Sold counts taken from
    // a single projected status query, so no entity object graph is materialised.
    public async Task<ProjectStockDto> GetStockAsync(Guid projectId)
    {
        var statuses = await Repository.GetAll().AsNoTracking()
            .Where(project => project.Id == projectId)
            .SelectMany(project => project.Blocs)
            .SelectMany(bloc => bloc.Floors)
            .SelectMany(floor => floor.Apartments)
            .Select(apartment => apartment.Status)
            .ToListAsync();

        // Counted in memory over the loaded statuses; statuses other than these three are not
        // counted, so [Available, Sold, Sold] gives 1, 0 and 2.
        return new ProjectStockDto
        {
            Available = statuses.Count(status => status == Status.Available),
            Booked = statuses.Count(status => status == Status.Booked),
            Sold = statuses.Count(status => status == Status.Sold),
        };
    }

    /// <summary>
    /// Flattens every apartment of every project, drafts included, as an untracked query that the
    /// count methods build on.
    /// </summary>
    private IQueryable<Apartment> ApartmentsQuery() => Repository.GetAll().AsNoTracking()
        .SelectMany(p => p.Blocs)
        .SelectMany(b => b.Floors)
        .SelectMany(f => f.Apartments);

    public async Task<double> GetActiveDealsCount(Status status)
    {
        return await ApartmentsQuery()
            .CountAsync(a => a.Status == status);
    }

    // Apartment counts per status across all projects; statuses without apartments are absent.
    public async Task<Dictionary<Status, int>> GetApartmentStatusCountsAsync()
    {
        // Grouped and counted in the database; two Sold and one Booked apartment give Sold 2 and
        // Booked 1.
        var groups = await ApartmentsQuery()
            .GroupBy(a => a.Status)
            .Select(g => new { g.Key, Count = g.Count() })
            .ToListAsync();

        return groups.ToDictionary(x => x.Key, x => x.Count);
    }

    public async Task<GetProjectDto> GetProjectById(Guid id)
    {
        // A tracked load with the apartments' modes, type, facade and client; premises and
        // parkings come without their own relations.
        var project = await Repository.GetAll()
            .Include(p => p.Premises)
            .Include(p => p.Blocs).ThenInclude(b => b.Floors).ThenInclude(f => f.Apartments).ThenInclude(a => a.ApartmentModes)
            .Include(p => p.Blocs).ThenInclude(b => b.Floors).ThenInclude(f => f.Apartments).ThenInclude(a => a.ApartmentType)
            .Include(p => p.Blocs).ThenInclude(b => b.Floors).ThenInclude(f => f.Apartments).ThenInclude(a => a.ApartmentFacade)
            .Include(p => p.Blocs).ThenInclude(b => b.Floors).ThenInclude(f => f.Apartments).ThenInclude(a => a.Client)
            .Include(p => p.Parkings)
            .FirstOrDefaultAsync(p => p.Id == id);

        return ObjectMapper.Map<GetProjectDto>(project);
    }

    public async Task<GetProjectDto> GetProjectByIdWithBasicProperties(Guid projectId)
    {
        // Loads only the project's own columns.
        var project = await Repository.GetAll()
            .Where(p => p.Id == projectId)
            .FirstOrDefaultAsync();

        return ObjectMapper.Map<GetProjectDto>(project);
    }


    public async Task<List<GetProjectDto>> SearchProjectsAsync(string keyword, int maxResultCount = 10)
    {
        var query = Repository.GetAll();

        if (!string.IsNullOrWhiteSpace(keyword))
        {
            // A blank keyword applies no filter, and with no ordering the database decides which
            // maxResultCount projects are returned; drafts are included.
            query = query.Where(p => p.Name != null && p.Name.Contains(keyword));
        }

        var projects = await query
            .Take(maxResultCount)
            .ToListAsync();

        return ObjectMapper.Map<List<GetProjectDto>>(projects);
    }

    public async Task<List<GetProjectDto>> GetAllProjectsDto()
    {
        // Every project, drafts included, with its own columns only.
        var projects = await Repository.GetAll().AsNoTracking().ToListAsync();
        return ObjectMapper.Map<List<GetProjectDto>>(projects);
    }

    public async Task<(bool ok, string message)> CheckIfProjectCanBeDeleted(
        Guid id)
    {
        // Loads the units of every kind, so each blocking check below runs against the stored
        // statuses.
        var project = await Repository.GetAll()
            .Include(p => p.Blocs)
            .ThenInclude(b => b.Floors)
            .ThenInclude(f => f.Apartments)
            .Include(p => p.Parkings)
            .Include(p => p.Premises)
            .FirstOrDefaultAsync(p => p.Id == id);

        // Checks run in order apartments, premises, parkings, suppliers, and only the first
        // blocking reason is returned; a Booked or Sold unit of any kind blocks deletion.
        if (project.Blocs.Any(b => b.Floors.Any(f => f.Apartments.Any(a => a.Status == Status.Booked || a.Status == Status.Sold))))
            return (false, "YouCannotDeleteThisProjectBecauseOfApartment");

        if (project.Premises.Any(p => p.Status == Status.Booked || p.Status == Status.Sold))
            return (false, "YouCannotDeleteThisProjectBecauseOfLocal");

        if (project.Parkings.Any(p => p.Status == Status.Booked || p.Status == Status.Sold))
            return (false, "YouCannotDeleteThisProjectBecauseOfParking");

        // same for suppliers
        if ((await _supplierProjectAppService.GetSupplierProjectByProjectId(id)).Any(s => s.Status == PaymentStatus.Active))
            return (false, "YouCannotDeleteThisProjectBecauseOfSupplier");

        // Reached only when nothing blocks, giving ok true and an empty message.
        return (IsDeleted: true, string.Empty);
    }
}
