/*
 * Exercises the carrier and allocation registries against in-memory providers, each backed by a
 * dictionary of ids to names. The carrier tests check how kinds are normalised and looked up, the
 * fallback names for records and kinds no provider knows, and merged searches across several
 * kinds. The allocation test checks that an allocation belongs only to the carrier its provider
 * records, while a kind with no provider is let through.
 */
using CytaVex.Allocations;
using CytaVex.Carriers;

namespace CytaVex.Domain.Tests;

public class CarrierAndAllocationRegistryTests
{
    private static readonly Guid Tower = Guid.NewGuid();
    private static readonly Guid Garden = Guid.NewGuid();

    /// <summary>
    /// A carrier provider over a fixed dictionary. Names and existence come straight from the rows.
    /// Search matches a substring of the name, ignoring case, where a null term matches everything,
    /// and then keeps the first take matches.
    /// </summary>
    private sealed class Carriers(string kind, string entityType, Dictionary<Guid, string> rows) : ICarrierProvider
    {
        public string Kind => kind;
        public string KindLabelKey => "Carrier_" + kind;
        public string RequiredPermission => string.Empty;
        public string EntityType => entityType;

        public Task<IReadOnlyDictionary<Guid, string>> NamesAsync(IReadOnlyList<Guid> ids) =>
            Task.FromResult<IReadOnlyDictionary<Guid, string>>(rows.Where(row => ids.Contains(row.Key)).ToDictionary());

        public Task<IReadOnlyList<CarrierOption>> SearchAsync(string term, int take) =>
            Task.FromResult<IReadOnlyList<CarrierOption>>(rows
                .Where(row => row.Value.Contains(term ?? string.Empty, StringComparison.OrdinalIgnoreCase))
                .Select(row => new CarrierOption(new CarrierRef(kind, row.Key), row.Value, KindLabelKey)).Take(take).ToList());

        public Task<bool> ExistsAsync(Guid id) => Task.FromResult(rows.ContainsKey(id));
    }

    /// <summary>
    /// Each provider's kind differs from its entity type, so lookup by kind and lookup by entity
    /// type can be told apart: the promotion kind maps to the Project entity and the listing kind
    /// to Listing.
    /// </summary>
    private static CarrierRegistry Registry() => new(
    [
        new Carriers("promotion", "Project", new() { [Tower] = "Résidence La Tour" }),
        new Carriers("listing", "Listing", new() { [Garden] = "Villa du Jardin" }),
    ]);

    [Fact]
    public void Kinds_are_normalised_and_looked_up_either_way()
    {
        var registry = Registry();

        // Kinds come back ordered with listing before promotion, not in the order the providers
        // were registered.
        Assert.Equal(["listing", "promotion"], registry.Kinds);
        // Knows trims and ignores case, and blank input is unknown. KindFor maps an entity type
        // back to its kind regardless of case, so "project" finds Project.
        Assert.True(registry.Knows(" PROMOTION "));
        Assert.False(registry.Knows(" "));
        Assert.Equal("Project", registry.EntityTypeOf("promotion"));
        Assert.Equal("promotion", registry.KindFor("project"));
        // A kind with no provider gets the kind itself as its label key rather than failing.
        Assert.Equal("unknown-kind", registry.KindLabelKeyOf("unknown-kind"));
    }

    [Fact]
    public async Task Names_fall_back_to_the_kind_for_an_unknown_record_or_kind()
    {
        var registry = Registry();
        // One known record, one missing record of a known kind, and one record of a kind with no
        // provider; the last two are named by their kind string.
        var missing = new CarrierRef("promotion", Guid.NewGuid());
        var unbacked = new CarrierRef("site", Guid.NewGuid());

        var names = await registry.NamesAsync([new CarrierRef("promotion", Tower), missing, unbacked]);

        Assert.Equal("Résidence La Tour", names[new CarrierRef("promotion", Tower)]);
        Assert.Equal("promotion", names[missing]);
        Assert.Equal("site", names[unbacked]);
        // A carrier of a kind with no provider is reported as not existing, unlike the allocation
        // registry, which accepts an unknown kind.
        Assert.False(await registry.ExistsAsync(unbacked));
    }

    [Fact]
    public async Task Search_merges_the_asked_kinds_by_name_and_keeps_the_take()
    {
        // The duplicate listing, the mixed-case Promotion and the unknown site are asked for
        // together, and an empty term matches every row. Merged results are ordered by name, so
        // "Résidence…" sorts before "Villa…" and take 1 keeps only the promotion record.
        var options = await Registry().SearchAsync(["listing", "Promotion", "listing", "site"], string.Empty, take: 1);

        Assert.Equal("Résidence La Tour", Assert.Single(options).Name);
    }

    /// <summary>
    /// An allocation provider for the phase kind, where each phase records a name and its owning
    /// carrier. Search lists only the phases of the given carrier, and BelongsToAsync is false for
    /// an unknown id as well as for a phase of another carrier.
    /// </summary>
    private sealed class PhaseAllocations(Dictionary<Guid, (string Name, CarrierRef Carrier)> phases) : IAllocationProvider
    {
        public string Kind => "phase";
        public string KindLabelKey => "Allocation_Phase";

        public Task<IReadOnlyList<AllocationOption>> SearchAsync(CarrierRef carrier, string term, int take) =>
            Task.FromResult<IReadOnlyList<AllocationOption>>(phases.Where(phase => phase.Value.Carrier == carrier)
                .Select(phase => new AllocationOption(new AllocationRef(Kind, phase.Key), phase.Value.Name)).Take(take).ToList());

        public Task<IReadOnlyDictionary<Guid, string>> NamesAsync(IReadOnlyList<Guid> ids) =>
            Task.FromResult<IReadOnlyDictionary<Guid, string>>(phases.Where(phase => ids.Contains(phase.Key))
                .ToDictionary(phase => phase.Key, phase => phase.Value.Name));

        public Task<bool> BelongsToAsync(Guid id, CarrierRef carrier) =>
            Task.FromResult(phases.TryGetValue(id, out var phase) && phase.Carrier == carrier);
    }

    [Fact]
    public async Task An_allocation_belongs_to_its_carrier_and_an_unknown_kind_never_blocks()
    {
        var site = new CarrierRef("promotion", Tower);
        var other = new CarrierRef("promotion", Garden);
        var structure = Guid.NewGuid();
        var registry = new AllocationRegistry([new PhaseAllocations(new() { [structure] = ("Gros œuvre", site) })]);

        Assert.True(await registry.BelongsToAsync(new AllocationRef("phase", structure), site));
        Assert.False(await registry.BelongsToAsync(new AllocationRef("phase", structure), other));
        // No provider is registered for the lot kind, so the registry accepts the pair whatever
        // the carrier.
        Assert.True(await registry.BelongsToAsync(new AllocationRef("lot", Guid.NewGuid()), other));
        Assert.Equal("Gros œuvre", Assert.Single(await registry.SearchAsync(site, "")).Name);
        Assert.Empty(await registry.SearchAsync(other, ""));
    }
}
