/*
 * Serves apartment types through the base CRUD service, and adds untracked list queries that
 * project rows into DTOs inside the query. The short list tags every row as a type setting and has
 * the same shape as the façade service's short list. AddOrUpdateAsync loads or creates the entity,
 * copies the name and description, and saves through the unit of work. ApartmentTypeMapProfile
 * registers Mapster mappings in both directions between the entity and its get, create and edit
 * DTOs.
 */
using Microsoft.EntityFrameworkCore;
using CytaVex.Enums;
using Mapster;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.Dtos;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos;

namespace CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes;

public class ApartmentTypeAppService(IRepository<ApartmentType, Guid> repository,
    IUnitOfWork unitOfWork, ICurrentUser currentUser, ICurrentCompany currentCompany)
    : CrudAppServiceBase<ApartmentType, GetApartmentTypeDto, Guid,
        CreateApartmentTypeDto, EditApartmentTypeDto>(repository, unitOfWork, currentUser, currentCompany),
        IApartmentTypeAppService
{
    public List<GetApartmentTypeDto>  GetAllTypesFromCache()
    {
       // Runs the database query synchronously and blocks until it completes. No cache is read.
       return GetAllTypesFromDB().GetAwaiter().GetResult();
    }

    public async Task<List<GetApartmentTypeDto>> GetAllTypesFromDB()
    {
       return await Repository.GetAll().AsNoTracking().Select(s=> new GetApartmentTypeDto 
       {
           Id  =s.Id,
           Name = s.Name,
           Description = s.Description,
            CreationTime = s.CreationTime
       }).ToListAsync();
    }

    public async Task<List<GetAppartmentSettingShortDto>>  GetAllTypeShortListAsync()
    {
       // Type is fixed to Type here, so these rows can be told apart from façade rows of the same
       // DTO.
       return await Repository.GetAll().AsNoTracking().Select(s=> new GetAppartmentSettingShortDto 
       {
           Id  =s.Id,
           Name = s.Name,
           Description = s.Description,
           CreationTime = s.CreationTime,
           Type = EnumAppartmentSetting.Type
       }).ToListAsync();
    }

    /// <summary>
    /// A null request Id adds a type; any other Id edits the stored one, as this context holds or
    /// reads it, with its token. CreationTime from the request is not copied.
    /// </summary>
    public async Task<bool>  AddOrUpdateAsync(GetAppartmentSettingShortDto request)
    {
       var apartmentType = request.Id is { } id ? await Repository.GetAsync(id) : new ApartmentType();
       apartmentType.Name = request.Name;
       apartmentType.Description =  request.Description;
       await Repository.InsertOrUpdateAsync(apartmentType);
       // Saves synchronously inside the async method, so the thread waits on the database write.
       UnitOfWork.SaveChanges();
       return true;
    }

    /// <summary>
    /// No ordering is applied, so the database decides which type comes first. Returns null when
    /// the table is empty.
    /// </summary>
    public ApartmentType? GetFirstOrDefault()
        => Repository.GetAll().FirstOrDefault();

    public override Task<GetApartmentTypeDto> CreateAsync(CreateApartmentTypeDto input)
    {
        return base.CreateAsync(input);
    }
}

public class ApartmentTypeMapProfile : IRegister
{
    public void Register(TypeAdapterConfig config)
    {
        config.NewConfig<ApartmentType, GetApartmentTypeDto>().TwoWays();
        config.NewConfig<CreateApartmentTypeDto, ApartmentType>().TwoWays();
        config.NewConfig<EditApartmentTypeDto, ApartmentType>().TwoWays();
    }
}
