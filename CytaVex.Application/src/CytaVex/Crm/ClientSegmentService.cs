/*
 * Manages a company's saved client segments, each a name plus a SegmentFilterDto stored as JSON in
 * FilterJson. GetAllAsync first seeds three preset segments when none exist, then returns all of
 * them sorted by Order and then Name. SaveAsync creates or updates a segment after checking its
 * name, and DeleteAsync removes one. Map turns each stored filter back into a DTO through
 * ReadFilter, which turns unreadable JSON into an empty filter.
 */
using CytaVex.Clients;
using System.Text.Json;
using CytaVex.Domain;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Crm;

public class ClientSegmentService : AppServiceBase, IClientSegmentService
{
    private readonly IRepository<ClientSegment, Guid> _segments;
    private readonly IUnitOfWork _unitOfWork;

    public ClientSegmentService(
        IRepository<ClientSegment, Guid> segments,
        IUnitOfWork unitOfWork,
        ICurrentUser currentUser,
        ICurrentCompany currentCompany) : base(currentUser, currentCompany)
    {
        _segments = segments;
        _unitOfWork = unitOfWork;
    }

    public async Task<List<ClientSegmentDto>> GetAllAsync()
    {
        // Seeding happens only here, not in GetAsync; if every segment is later deleted, the next
        // call seeds the presets again.
        await EnsureDeliveredAsync();
        List<ClientSegment> segments = await _segments.GetAll().AsNoTracking()
            .OrderBy(s => s.Order).ThenBy(s => s.Name).ToListAsync();
        return segments.Select(Map).ToList();
    }

    public async Task<ClientSegmentDto?> GetAsync(Guid id)
    {
        ClientSegment? segment = await _segments.GetAll().AsNoTracking().FirstOrDefaultAsync(s => s.Id == id);
        return segment is null ? null : Map(segment);
    }

    public async Task<ClientSegmentDto> SaveAsync(SaveClientSegmentDto input)
    {
        string name = input.Name?.Trim() ?? string.Empty;
        if (name.Length == 0)
        {
            throw new AppException("SegmentNameRequired");
        }

        // For a new segment input.Id is null, so any existing segment with the same name blocks
        // it; for an edit, the segment's own row is excluded. Names are compared after trimming.
        if (await _segments.GetAll().AnyAsync(s => s.Name == name && s.Id != input.Id))
        {
            throw new AppException("SegmentNameTaken");
        }

        ClientSegment segment;
        if (input.Id.HasValue)
        {
            Guid id = input.Id.GetValueOrDefault();
            segment = await _segments.FirstOrDefaultAsync(s => s.Id == id)
                ?? throw new AppException("SegmentNotFound");
            // Called on the loaded entity before its name and filter are overwritten.
            ConcurrencyArming.ArmFor(_segments, segment, input);
        }
        else
        {
            // The cast to int? makes MaxAsync return null when there is no segment, so the first
            // one gets Order 0 and each later one goes after the current highest.
            int order = (await _segments.GetAll().MaxAsync(s => (int?)s.Order)) ?? -1;
            segment = new ClientSegment { Id = Guid.NewGuid(), CompanyId = CurrentCompany.CompanyId, Order = order + 1 };
            await _segments.InsertAsync(segment);
        }

        segment.Name = name;
        // A null filter is saved as an empty filter, so FilterJson always holds an object.
        segment.FilterJson = JsonSerializer.Serialize(input.Filter ?? new SegmentFilterDto());
        await _unitOfWork.SaveChangesAsync();
        return Map(segment);
    }

    public async Task DeleteAsync(Guid id)
    {
        ClientSegment segment = await _segments.FirstOrDefaultAsync(s => s.Id == id)
            ?? throw new AppException("SegmentNotFound");
        await _segments.DeleteAsync(segment);
        await _unitOfWork.SaveChangesAsync();
    }

    // Les sélections proposées sont créées à la première demande, tant que la compagnie n'en a
    // encore aucune.
    private async Task EnsureDeliveredAsync()
    {
        // Any existing segment, preset or not, stops the seeding.
        if (await _segments.GetAll().AnyAsync())
        {
            return;
        }

        (string Preset, string Name, SegmentFilterDto Filter)[] delivered =
        [
            ("Cold", "Clients qui se refroidissent", new SegmentFilterDto { NotContactedForDays = 90 }),
            ("StaleLeads", "Prospects sans suite", new SegmentFilterDto { NotContactedForDays = 30, Status = ClientStatus.New }),
            ("Negotiating", "En négociation", new SegmentFilterDto { Status = ClientStatus.Negotiating })
        ];

        // Order follows the array position, 0 to 2, so the presets come before segments added
        // later through SaveAsync.
        for (int i = 0; i < delivered.Length; i++)
        {
            await _segments.InsertAsync(new ClientSegment
            {
                Id = Guid.NewGuid(),
                CompanyId = CurrentCompany.CompanyId,
                Name = delivered[i].Name,
                FilterJson = JsonSerializer.Serialize(delivered[i].Filter),
                PresetKey = delivered[i].Preset,
                Order = i
            });
        }

        // A single save call writes all three inserts together.
        await _unitOfWork.SaveChangesAsync();
    }

    private static ClientSegmentDto Map(ClientSegment segment) => new ClientSegmentDto
    {
        Id = segment.Id,
        RowVersion = segment.RowVersion,
        Name = segment.Name,
        Filter = ReadFilter(segment.FilterJson),
        PresetKey = segment.PresetKey,
        Order = segment.Order
    };

    internal static SegmentFilterDto ReadFilter(string json)
    {
        try
        {
            // The JSON text "null" deserialises to null, which also yields an empty filter.
            return JsonSerializer.Deserialize<SegmentFilterDto>(json) ?? new SegmentFilterDto();
        }
        catch (JsonException)
        {
            // Un filtre illisible donne un filtre vide plutôt qu'une erreur.
            return new SegmentFilterDto();
        }
    }
}
