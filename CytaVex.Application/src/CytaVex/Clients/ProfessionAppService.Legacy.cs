/*
 * Exposes profession records through ABP's generic CRUD service and adds three custom operations:
 * listing all professions as DTOs, creating one by name, and renaming one. Create and rename load
 * every stored name and reject a name that matches one of them ignoring case, throwing
 * AlreadyExistsException.
 */
using Abp.Application.Services;
using Abp.Domain.Repositories;

using cytaVex.Clients.Dtos;
using cytaVex.Exceptions;

using Microsoft.EntityFrameworkCore;

namespace cytaVex.Clients;

public class ProfessionAppService(IRepository<Profession, Guid> repository) : AsyncCrudAppService<Profession, ProfessionDto, Guid>(repository), IProfessionAppService
{
    public async Task<List<ProfessionDto>> GetAllProfessionDto()
    {
        // Read-only query: no change tracking is needed because the entities are only mapped to
        // DTOs.
        List<Profession> professions = await Repository
            .GetAll()
            .AsNoTracking()
            .ToListAsync();

        return this.ObjectMapper.Map<List<ProfessionDto>>(professions);
    }

    public async Task<ProfessionDto> CreateAsync(string name)
    {
        // A stored "Nurse" blocks creating "nurse".
        if ((await Repository.GetAll()
            .AsNoTracking()
            .Select(p => p.Name)
            .ToListAsync()
            ).Any(tag => tag.Equals(name, StringComparison.OrdinalIgnoreCase)))
        {
            throw new AlreadyExistsException();
        }

        var result = await Repository.InsertAsync(new Profession { Id = Guid.NewGuid(), Name = name });
        return ObjectMapper.Map<ProfessionDto>(result);
    }

    public async Task<ProfessionDto> UpdateAsync(Guid id, string currentName, string newName)
    {
        // The check is skipped only when the caller's currentName equals newName exactly, so
        // renaming "Nurse" to "nurse" still throws.
        if ((await Repository.GetAll()
            .AsNoTracking()
            .Select(p => p.Name)
            .ToListAsync()
            ).Any(tag => tag.Equals(newName, StringComparison.OrdinalIgnoreCase)) && currentName != newName)
        {
            throw new AlreadyExistsException();
        }

        // The stored entity is loaded and only its name is changed.
        var profession = await Repository.GetAsync(id);
        profession.Name = newName;
        var result = await Repository.UpdateAsync(profession);
        return ObjectMapper.Map<ProfessionDto>(result);
    }
}
