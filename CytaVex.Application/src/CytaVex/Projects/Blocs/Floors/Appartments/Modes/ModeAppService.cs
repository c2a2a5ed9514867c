/*
 * Extends the generic CRUD service for modes with list queries and an add-or-update entry point.
 * Both list methods project rows straight into DTOs inside the query with tracking disabled, so no
 * Mode entities reach the change tracker. AddOrUpdateAsync loads or creates a Mode, copies two
 * fields onto it, passes it to the repository and saves through the unit of work.
 */
using CytaVex.Enums;
using CytaVex.Domain;
using CytaVex.Projects.Blocs.Floors.Appartments.Modes.Dtos;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Projects.Blocs.Floors.Appartments.Modes;

public class ModeAppService(IRepository<Mode, Guid> repository, IUnitOfWork unitOfWork, ICurrentUser currentUser,
    ICurrentCompany currentCompany)
    : CrudAppServiceBase<Mode, GetModeDto, Guid, CreateModeDto, EditModeDto>(repository, unitOfWork, currentUser,
        currentCompany), IModeAppService
{
    public async Task<List<AppartmentFacades.Dtos.GetAppartmentSettingShortDto>> GetAlModeShortListAsync()
    {
        // Each row is tagged as EnumAppartmentSetting.Mode, because the short DTO is the shared
        // one from the AppartmentFacades namespace.
        return await Repository.GetAll()
            .AsNoTracking()
            .Select(s => new AppartmentFacades.Dtos.GetAppartmentSettingShortDto
            {
                Id = s.Id,
                Name = s.Name,
                Description = s.Description,
                CreationTime = s.CreationTime,
                Type = Enums.EnumAppartmentSetting.Mode
            })
            .ToListAsync();
    }

    public async Task<bool> AddOrUpdateAsync(AppartmentFacades.Dtos.GetAppartmentSettingShortDto request)
    {
        // A null request Id adds a mode; any other Id edits the stored one, as this context holds
        // or reads it, with its token.
        var mode = request.Id is { } id ? await Repository.GetAsync(id) : new Mode();
        // Only Name and Description are copied; the request's Type and CreationTime are not
        // applied to the mode.
        mode.Name = request.Name;
        mode.Description = request.Description;

        await Repository.InsertOrUpdateAsync(mode);

        UnitOfWork.SaveChanges();

        return true;
    }

    public async Task<List<GetModeDto>> GetAllModesFromDB()
    {
        return await Repository.GetAll()
            .AsNoTracking()
            .Select(s => new GetModeDto
            {
                Id = s.Id,
                Name = s.Name,
                Description = s.Description,
                CreationTime = s.CreationTime
            })
            .ToListAsync();
    }
}
