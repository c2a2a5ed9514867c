/*
 * Serves apartment façades through the base CRUD service, and adds untracked list queries that
 * project rows into DTOs inside the query. The short list tags every row as a façade setting.
 * AddOrUpdateAsync loads or creates the entity, copies the name and description, and saves through
 * the unit of work. ApartmentFacadeMapProfile registers Mapster mappings in both directions
 * between the entity and its get, create and edit DTOs.
 */
using Microsoft.EntityFrameworkCore;
using CytaVex.Enums;
using Mapster;
using CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos;

namespace CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades;

public class ApartmentFacadeAppService(IRepository<ApartmentFacade, Guid> repository,
    IUnitOfWork unitOfWork, ICurrentUser currentUser, ICurrentCompany currentCompany)
    : CrudAppServiceBase<ApartmentFacade, GetApartmentFacadeDto, Guid,
        CreateApartmentFacadeDto, EditApartmentFacadeDto>(repository, unitOfWork, currentUser, currentCompany),
        IApartmentFacadeAppService
{
    public List<GetApartmentFacadeDto>  GetAllFacadesFromCache()
    {
       // Reads straight from the database and blocks the calling thread until the async query
       // completes. No cache is consulted here.
       return GetAllFacadesFromDB().GetAwaiter().GetResult();
    }
    public async Task<List<GetApartmentFacadeDto>>  GetAllFacadesFromDB()
    {
       return await Repository.GetAll().AsNoTracking().Select(s=> new GetApartmentFacadeDto 
       {
           Id  =s.Id,
           Name = s.Name,
           Description = s.Description,
            CreationTime = s.CreationTime,
       }).ToListAsync();
    }
    public async Task<List<GetAppartmentSettingShortDto>>  GetAllFacadeShortListAsync()
    {
       // Uses the same projection as GetAllFacadesFromDB, with Type fixed to Facade so that each
       // row says which kind of setting it is.
       return await Repository.GetAll().AsNoTracking().Select(s=> new GetAppartmentSettingShortDto 
       {
           Id  =s.Id,
           Name = s.Name,
           Description = s.Description,
           CreationTime = s.CreationTime,
           Type = EnumAppartmentSetting.Facade
       }).ToListAsync();
    }

     /// <summary>
     /// A null Id adds a façade; any other Id edits the stored one, as this context holds or reads
     /// it, with its token. CreationTime from the request is ignored.
     /// </summary>
     public async Task<bool>  AddOrUpdateAsync(GetAppartmentSettingShortDto request)
    {
       var facade = request.Id is { } id ? await Repository.GetAsync(id) : new ApartmentFacade();
       facade.Name = request.Name;
       facade.Description =  request.Description;
       await Repository.InsertOrUpdateAsync(facade);
       await UnitOfWork.SaveChangesAsync();
       return true;
    }

    /// <summary>
    /// No ordering is applied, so the database decides which façade comes back. Returns null when
    /// none exist.
    /// </summary>
    public ApartmentFacade? GetFirstOrDefault()
        => Repository.GetAll().FirstOrDefault();
}
public class ApartmentFacadeMapProfile : IRegister
{
    public void Register(TypeAdapterConfig config)
    {
        config.NewConfig<ApartmentFacade, GetApartmentFacadeDto>().TwoWays();
        config.NewConfig<CreateApartmentFacadeDto, ApartmentFacade>().TwoWays();
        config.NewConfig<EditApartmentFacadeDto, ApartmentFacade>().TwoWays();
    }
}
