/*
 * Serves projects on top of the generic async CRUD service: paged and filtered lists, a short
 * id-and-name list, cost and deal totals, supplier-linked projects, and the project stats record.
 * There are two list paths. GetAllAsync maps full project graphs to GetProjectDto, while
 * GetAllProjectsAsync reads stored figures from ProjectStats. RemovedClientAllSettingsAsync
 * detaches a client from everything by calling the parking, cashier, premise and apartment
 * services in turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Abp.Application.Services;
using Abp.Application.Services.Dto;
using Abp.Domain.Repositories;
using Abp.Linq.Extensions;
using AutoMapper;
using cytaVex.Cashiers;
using cytaVex.Customers;
using cytaVex.Projects.Blocs.Floors.Appartments;
using cytaVex.Projects.Clients.Dtos;
using cytaVex.Projects.Dtos;
using cytaVex.Projects.Parkings;
using cytaVex.Projects.Premises;
using cytaVex.Repositories.Projects.Dto;
using cytaVex.Suppliers;
using cytaVex.Timelines;
using Microsoft.EntityFrameworkCore;

namespace cytaVex.Projects;

public class ProjectAppService : AsyncCrudAppService<Project, GetProjectDto, Guid, PagedProjectResultRequestDto,
    CreateProjectDto, EditProjectDto>,
    IProjectAppService
{
    private readonly IApartmentAppService _apartmentAppService;
    private readonly ICashierAppService _cashierAppService;
    private readonly IParkingAppService _parkingAppService;
    private readonly IPremiseAppService _premiseAppService;

    private readonly IRepository<ProjectStats, Guid> _projectStatsRepository;


    public ProjectAppService(IRepository<Project, Guid> repository,
        IRepository<ProjectStats, Guid> projectStatsRepository, IPremiseAppService premiseAppService,
        ICashierAppService cashierAppService, IParkingAppService parkingAppService,
        IApartmentAppService apartmentAppService) :
        base(repository)
    {
        _projectStatsRepository = projectStatsRepository;
        _cashierAppService = cashierAppService;
        _parkingAppService = parkingAppService;
        _premiseAppService = premiseAppService;
        _apartmentAppService = apartmentAppService;
    }

    public override async Task<PagedResultDto<GetProjectDto>> GetAllAsync(PagedProjectResultRequestDto input)
    {
        // Premises and the bloc, floor and apartment tree are loaded so the mapped DTO can compute
        // its counts. The keyword matches the trimmed, lower-cased name or the lower-cased
        // description.
        var query =
            Repository.GetAll()
                .Include(proj => proj.Premises)
                .Include(proj => proj.Blocs).ThenInclude(b => b.Floors)
                .Include(proj => proj.Blocs).ThenInclude(b => b.Floors).ThenInclude(f => f.Apartments)
                .WhereIf(!string.IsNullOrWhiteSpace(input.Keyword),
                    proj => proj.Name.Trim().ToLower().Contains(input.Keyword.Trim().ToLower())
                            || proj.Description.ToLower().Contains(input.Keyword.Trim().ToLower())
                ).AsQueryable();
        // Counted before paging, so the total covers every matching project and not just the
        // current page.
        var count = await query.CountAsync();


        // input.Sorting is a string parsed by System.Linq.Dynamic.Core, so it must name members
        // that exist on Project.
        var by = await query.OrderBy(input.Sorting).PageBy(input).ToListAsync();
        var ava = ObjectMapper.Map<List<GetProjectDto>>(by);
        return new PagedResultDto<GetProjectDto>(count, ava);
    }


    public async Task<List<SelectItemDto>> GetShortProjectListAsync()
    {
        // Only id and name are selected, then sorted by name in memory after the query returns.
        return (await Repository.GetAll().AsNoTracking().Select(s => new SelectItemDto
        {
            Id = s.Id,
            Name = s.Name
        }).ToListAsync()).OrderBy(s => s.Name).ToList();
    }


    public async Task<decimal> GetTotalCostOfProjectByIdAsync(Guid projectId)
    {
         // Sums Size times Price over every apartment on every floor of every bloc of the project.
         // For example, apartments of 100 m² at 1500 and 50 m² at 2000 give 250000.
         decimal ava = await Repository.GetAll().AsNoTracking()
            .Where(s => s.Id == projectId)
            .SelectMany(s => s.Blocs)
            .SelectMany(b => b.Floors)
            .SelectMany(f => f.Apartments)
            .SumAsync(a => (decimal)a.Size * a.Price);

        // Any total that is not positive, including a project with no apartments, is reported as
        // 0.
        return  ava > 0 ? Convert.ToDecimal(ava) : 0; } public async Task<List<GetAllProjectsDto>> GetSupplierProjectsAsync(Guid supplierId)
{
    // Returns the projects linked to the supplier through the Suppliers join. They are mapped with
    // a mapper built on each call from the nested MappingProfile rather than with ObjectMapper.
    var result = await Repository.GetAll()
        .Include(sup => sup.Suppliers)
        .Where(sp => sp.Suppliers.Any(proj => proj.SupplierId == supplierId)).ToListAsync();

    var config = new MapperConfiguration(cfg =>
    {
        cfg.AddProfile<MappingProfile>();
    });

    var mapper = config.CreateMapper();

    // Use the mapper to map the collection
    var mappedCollection = mapper.Map<List<GetAllProjectsDto>>(result);

    return mappedCollection;
}


    public async Task<PagedResultDto<GetAllProjectsDto>> GetAllProjectsAsync(GetAllProjectsInputDto input)
    {
        // Filters on the draft flag from the input. The optional keyword is a plain Contains on
        // the name, so case handling is left to the database.
        var query = Repository.GetAll().AsNoTracking().Include(x => x.ProjectStats)
            .Where(s => s.IsDraft == input.IsDraft);

        if (!string.IsNullOrEmpty(input.Keyword)) query = query.Where(p => p.Name.Contains(input.Keyword));

        var totalCount = await query.CountAsync();

        // Newest projects come first. Figures come from ProjectStats and fall back to 0 when a
        // project has no stats row.
        var projects = (await query.OrderByDescending(s => s.CreationTime).Skip(input.SkipCount)
            .Take(input.MaxResultCount).Include(s => s.ProjectStats)
            .ToListAsync()).Select(p => new GetAllProjectsDto
        {
            Id = p.Id,
            Name = p.Name,
            Address = p.Address,
            IsDraft = p.IsDraft,
            BlocksQty = p.ProjectStats?.BlocCount ?? default,
            OverAllTotal = p.ProjectStats?.TotalPayment ?? default,
            TotalCost = p.ProjectStats?.TotalPrice ?? default,
            Progress = p.ProjectStats?.PrograssBar ?? default
        }).ToList();

        return new PagedResultDto<GetAllProjectsDto>(totalCount, projects);
    }



    public async Task<bool> RemovedClientAllSettingsAsync(Guid clientId)
    {
        // The four services are awaited in this order, and true is returned once all of them
        // finish.
        await _parkingAppService.RemovedClientParkingByClientIdAsync(clientId);
        await _cashierAppService.RemovedClientCashByClientIdAsync(clientId);
        await _premiseAppService.RemovedClientLocalByClientIdAsync(clientId);
        await _apartmentAppService.RemovedClientApartmentsByClientIdAsync(clientId);


 
        return true;
    }

    public async Task<ProjectStatsDto> CreateProjectStatsAsync(ProjectStatsDto dto)
    {
        var mapped = ObjectMapper.Map<ProjectStats>(dto);

        var result = await _projectStatsRepository.InsertAsync(mapped);

        return ObjectMapper.Map<ProjectStatsDto>(result);
    }

    public async Task<ProjectStatsDto> UpdateProjectStatsAsync(Guid id, ProjectStatsDto projectStatsDto)
    {
        // The DTO is mapped to a new entity and updated, so the row changed is the one whose id
        // the DTO carries.
        var mappedId = ObjectMapper.Map<ProjectStats>(projectStatsDto);

        var result = await _projectStatsRepository.UpdateAsync(mappedId);

        return ObjectMapper.Map<ProjectStatsDto>(result);
    }

    public async Task<ProjectStatsDto> GetProjectStatsAsync(Guid id)
    {
        // If the project is missing, result is null and reading ProjectStats throws
        // NullReferenceException.
        var result = await Repository.GetAll().Include(x => x.ProjectStats)
            .FirstOrDefaultAsync(x => x.Id == id);

        return ObjectMapper.Map<ProjectStatsDto>(result.ProjectStats);
    }

    /// <summary>
    ///     This method return the projects count
    /// </summary>
    public async Task<double> GetProjectsCount()
    {
        return await Repository.CountAsync();
    }


    /// <summary>
    ///     This method return the count of sold apartments
    /// </summary>
    public async Task<double> GetActiveDealsCount()
    {
        // Counts apartments with Status.Sold over every bloc and floor of every project, and
        // returns the integer total as a double.
        var account = await Repository.GetAll().SumAsync(s =>
            s.Blocs.Sum(x => x.Floors.Sum(f => f.Apartments.Count(a => a.Status == Status.Sold))));
        return account;
    }
    /// <summary>
    ///     This method return the count of apartments with the given status
    /// </summary>
    public async Task<double> GetActiveDealsCount(Status status)
    {
        // Same count as above, but for the given status.
        var account = await Repository.GetAll().SumAsync(s =>
            s.Blocs.Sum(x => x.Floors.Sum(f => f.Apartments.Count(a => a.Status == status))));
        return account;
    }



    /// <summary>
    /// Profile loaded by the mapper in GetSupplierProjectsAsync. It maps Project to
    /// GetAllProjectsDto by matching member names.
    /// </summary>
    public class MappingProfile : Profile
    {
        public MappingProfile()
        {
            // Create a map between Project and GetAllProjectsDto
            CreateMap<Project, GetAllProjectsDto>();
        }
    }
}
