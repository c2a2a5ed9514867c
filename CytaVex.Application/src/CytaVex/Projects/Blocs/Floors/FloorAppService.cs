/*
 * Floor CRUD service on the generic base, adding a bulk remove that maps edit DTOs to Floor
 * objects and passes them to the repository.
 */
using CytaVex.Projects.Blocs.Floors.Dtos;

namespace CytaVex.Projects.Blocs.Floors;

public class FloorAppService : CrudAppServiceBase<Floor, GetFloorDto, Guid, CreateFloorDto, EditFloorDto>,
    IFloorAppService
{
    public FloorAppService(IRepository<Floor, Guid> repository, IUnitOfWork unitOfWork, ICurrentUser currentUser, ICurrentCompany currentCompany) : base(repository, unitOfWork, currentUser, currentCompany)
    {
    }

    public void RemoveRange(List<EditFloorDto> floors)
    {
        // An empty list skips both the mapping and the repository call. A null list throws here on
        // Count.
        if (floors.Count > 0)
        {
            Repository.RemoveRange(ObjectMapper.Map<List<Floor>>(floors));
        }
    }
}
