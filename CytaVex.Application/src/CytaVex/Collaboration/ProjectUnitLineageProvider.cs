/*
 * Finds the project each unit in a batch belongs to and returns a map from unit reference to a
 * list holding one project reference. LineageOfAsync fills one shared dictionary: apartments first
 * through AddApartmentsAsync's three chained lookups, then parkings and premises with one query
 * each. Ids picks each type's references out of the input, and a type with no references runs no
 * query. Ids not found in the database get no entry.
 */
using CytaVex.Domain;
using CytaVex.Modularity;
using CytaVex.Projects;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;

namespace CytaVex.Collaboration;

// A unit's lineage is the project it belongs to. Apartments reach their
// project through floor and bloc; parkings and premises point at it directly.
// The answer is a live, read-only projection and is never persisted.
public class ProjectUnitLineageProvider : IEntityLineageProvider
{
    private readonly IRepository<Apartment, Guid> _apartments;
    private readonly IRepository<Floor, Guid> _floors;
    private readonly IRepository<Bloc, Guid> _blocs;
    private readonly IRepository<Parking, Guid> _parkings;
    private readonly IRepository<Premise, Guid> _premises;

    public ProjectUnitLineageProvider(
        IRepository<Apartment, Guid> apartments,
        IRepository<Floor, Guid> floors,
        IRepository<Bloc, Guid> blocs,
        IRepository<Parking, Guid> parkings,
        IRepository<Premise, Guid> premises)
    {
        _apartments = apartments;
        _floors = floors;
        _blocs = blocs;
        _parkings = parkings;
        _premises = premises;
    }

    /// <summary>
    /// Ids matches these names without regard to case, and "local" is the name used for premises.
    /// </summary>
    public IReadOnlyCollection<string> EntityTypes =>
        new[] { "apartment",
                "local",
                "parking" };

    public async Task<IReadOnlyDictionary<EntityRef, IReadOnlyList<EntityRef>>> LineageOfAsync(
        IReadOnlyCollection<EntityRef> records)
    {
        // Keys are rebuilt from the lowercase type names and the stored ids, not copied from the
        // input, so an input of "Parking" is answered under "parking".
        var answer = new Dictionary<EntityRef, IReadOnlyList<EntityRef>>();

        await AddApartmentsAsync(records, answer);

        var parkingIds = Ids(records, "parking");
        if (parkingIds.Count > 0)
        {
            var parkings = _parkings.GetAll().AsNoTracking();
            // Contains over an in-memory list is turned by EF Core into an IN filter, so each type
            // needs one round trip. Only the key columns are selected.
            var rows = await parkings.Where(x => parkingIds.Contains(x.Id))
                .Select(x => new { x.Id, x.ProjectId })
                .ToListAsync();
            foreach (var parking in rows)
                answer[new EntityRef("parking", parking.Id)] =
                    new[] { new EntityRef("project", parking.ProjectId) };
        }

        var premiseIds = Ids(records, "local");
        if (premiseIds.Count > 0)
        {
            var premises = _premises.GetAll().AsNoTracking();
            var rows = await premises.Where(x => premiseIds.Contains(x.Id))
                .Select(x => new { x.Id, x.ProjectId })
                .ToListAsync();
            foreach (var premise in rows)
                answer[new EntityRef("local", premise.Id)] =
                    new[] { new EntityRef("project", premise.ProjectId) };
        }

        return answer;
    }

    // Apartment → floor → bloc → project: three steps, unlike the
    // single-table units.
    private async Task AddApartmentsAsync(
        IReadOnlyCollection<EntityRef> records,
        Dictionary<EntityRef, IReadOnlyList<EntityRef>> answer)
    {
        var ids = Ids(records, "apartment");
        if (ids.Count == 0) return;

        var apartments = _apartments.GetAll().AsNoTracking();
        // Each hop queries only the distinct ids found by the previous hop, so many apartments on
        // one floor cause a single floor lookup.
        var aRows = await apartments.Where(x => ids.Contains(x.Id))
            .Select(x => new { x.Id, x.FloorId })
            .ToListAsync();
        var floorIds = aRows.Select(x => x.FloorId).Distinct().ToList();

        var floors = _floors.GetAll().AsNoTracking();
        var fRows = await floors.Where(x => floorIds.Contains(x.Id))
            .Select(x => new { x.Id, x.BlocId })
            .ToListAsync();
        var blocIds = fRows.Select(x => x.BlocId).Distinct().ToList();

        var blocs = _blocs.GetAll().AsNoTracking();
        var bRows = await blocs.Where(x => blocIds.Contains(x.Id))
            .Select(x => new { x.Id, x.ProjectId })
            .ToListAsync();

        // Maps each found floor to its bloc's project, or to null when the bloc row was not
        // returned.
        var floorToProject =
            fRows.ToDictionary(
                floor => floor.Id,
                floor => bRows.FirstOrDefault(bloc => bloc.Id == floor.BlocId)?.ProjectId);

        foreach (var apartment in aRows)
        {
            // A floor or bloc that is not found still yields an entry, with an empty list. For
            // example, apartment A on floor F, whose bloc is missing, maps F to null and A to an
            // empty array.
            floorToProject.TryGetValue(apartment.FloorId, out var projectId);
            answer[new EntityRef("apartment", apartment.Id)] =
                projectId is { } value
                    ? new[] { new EntityRef("project", value) }
                    : Array.Empty<EntityRef>();
        }
    }

    /// <summary>
    /// Duplicates are removed after the case-insensitive match, so ("Parking", g1) and ("parking",
    /// g1) give a single g1.
    /// </summary>
    private static List<Guid> Ids(IReadOnlyCollection<EntityRef> records, string entityType) =>
        records.Where(record => string.Equals(record.EntityType, entityType, StringComparison.OrdinalIgnoreCase))
            .Select(record => record.Id)
            .Distinct()
            .ToList();
}
