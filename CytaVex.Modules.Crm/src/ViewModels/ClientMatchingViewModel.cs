using System.Collections.ObjectModel;
using System.Reactive;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Crm;
using CytaVex.Crm.Dtos;
using CytaVex.Modularity;
using CytaVex.Projects;
using CytaVex.Projects.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Crm.ViewModels;

/// <summary>Property matching for one client (PB-L).</summary>
public class ClientMatchingViewModel : LazyLoadedViewModelBase
{
    /// <summary>
    /// Match results are read by client id, so this id is the only link between the inputs and the
    /// saved criteria.
    /// </summary>
    private readonly IPropertyMatchingAppService _matching;
    private readonly IProjectAppService _projects;
    private readonly IEntityUi _entityUi;
    private readonly Guid _clientId;

    /// <summary>Matching is queried lazily, on first show.</summary>
    public ClientMatchingViewModel(
        IPropertyMatchingAppService matching,
        IProjectAppService projects,
        IEntityUi entityUi,
        Guid clientId)
    {
        _matching = matching;
        _projects = projects;
        _entityUi = entityUi;
        _clientId = clientId;

        SaveAndSearchCommand = ReactiveCommand.CreateFromTask(SaveAndSearchAsync);
        ClearCriteriaCommand = ReactiveCommand.CreateFromTask(ClearCriteriaAsync);
        OpenPropertyCommand = ReactiveCommand.CreateFromTask<PropertyMatchRow>(OpenPropertyAsync);
        BeginLoading();
    }

    // PB-L: the criteria block — its own inputs, seeded from the client's saved criteria.
    [Reactive] public decimal? BudgetMin { get; set; }
    [Reactive] public decimal? BudgetMax { get; set; }

    /// <summary>The chosen supply scope (any project / my listings); pre-filled from the
    /// saved preference's project. Loaded once on open.</summary>
    [Reactive] public ScopeOption? Scope { get; set; }

    [Reactive] public List<ScopeOption> Scopes { get; set; } = new();

    [Reactive] public PropertyKind? PreferredKind { get; set; }
    [Reactive] public double? MinSize { get; set; }

    /// <summary>Every kind except Listing — listings are chosen through the scope.</summary>
    public IEnumerable<PropertyKind> PropertyKinds { get; } =
        Enum.GetValues<PropertyKind>().Where(k => k != PropertyKind.Listing).ToList();

    // PB-L: read-only, ranked matches.
    [Reactive] public ObservableCollection<PropertyMatchRow> Matches { get; set; } = new();
    [Reactive] public bool HasMatches { get; set; }
    [Reactive] public bool IsSearching { get; set; }
    [Reactive] public bool HasNoCriteria { get; set; } = true;

    /// <summary>Persists the criteria, then re-runs — one click for the common 'tweak & refetch'.</summary>
    public ReactiveCommand<Unit, Unit> SaveAndSearchCommand { get; }

    /// <summary>Blanks the inputs, persists the empty criteria, and clears the results — PB-L.</summary>
    public ReactiveCommand<Unit, Unit> ClearCriteriaCommand { get; }

    /// <summary>Opens a match's source property in its module — PB-L.</summary>
    public ReactiveCommand<PropertyMatchRow, Unit> OpenPropertyCommand { get; }

    protected override async Task OnLoadAsync()
    {
        // The scope list: any project, then the agency's own listings.
        List<GetProjectDto> projects = new();
        // If projects fail to load, the list still offers Any and My listings, and a saved project
        // preference falls back to Any below.
        try { projects = await _projects.GetAllProjectsWithNoIncludeAsync(); }
        catch (Exception) { /* best-effort — 'My listings' alone still works */ }
        // Any must stay first, because the fallbacks below and ClearCriteriaAsync take Scopes[0]
        // as the neutral scope.
        var scopes = new List<ScopeOption> { ScopeOption.Any() };
        scopes.AddRange(projects.Select(p => ScopeOption.ForProject(p.Id, p.Name)));
        scopes.Add(ScopeOption.OwnListings());
        Scopes = scopes;

        var criteria = await _matching.GetCriteriaAsync(_clientId);
        BudgetMin = criteria.BudgetMin;
        BudgetMax = criteria.BudgetMax;
        PreferredKind = criteria.PreferredPropertyKind == PropertyKind.Listing
            ? null : criteria.PreferredPropertyKind; // Listing is the scope, not a kind
        MinSize = criteria.MinSize;
        // A saved Listing kind selects the own-listings scope and ignores any saved project.
        Scope = criteria.PreferredPropertyKind == PropertyKind.Listing
            ? Scopes.First(s => s.IsListings)
            : (criteria.PreferredProjectId is { } pid
                ? Scopes.FirstOrDefault(s => s.ProjectId == pid) ?? Scopes[0] // without the project → Any, not a mislabelled kind
                : Scopes[0]);
        // This search is not caught here, so a failure propagates out of the load.
        await SearchAsync();
    }

    /// <summary>
    /// Listings are stored as a kind: the listings scope replaces PreferredKind with Listing, and
    /// the project id comes only from the scope.
    /// </summary>
    private MatchCriteriaDto CurrentCriteria() => new()
    {
        BudgetMin = BudgetMin,
        BudgetMax = BudgetMax,
        MinSize = MinSize,
        PreferredPropertyKind = Scope?.IsListings == true ? PropertyKind.Listing : PreferredKind,
        PreferredProjectId = Scope?.ProjectId
    };

    private async Task SaveAndSearchAsync()
    {
        IsSearching = true;
        try
        {
            // Saving must come first, because FindMatchesForClientAsync takes only the client id
            // and so can only see criteria already persisted.
            await _matching.SaveCriteriaAsync(_clientId, CurrentCriteria());
            await SearchAsync();
        }
        catch (Exception ex) { DisplayError(ex.Message); }
        finally { IsSearching = false; }
    }

    private async Task SearchAsync()
    {
        // This is judged on the current inputs, and when they are empty the results are cleared
        // without querying.
        HasNoCriteria = CurrentCriteria().IsEmpty;
        if (HasNoCriteria)
        {
            Matches = new ObservableCollection<PropertyMatchRow>();
            HasMatches = false;
            return;
        }
        var rows = await _matching.FindMatchesForClientAsync(_clientId);
        // A new collection is assigned rather than refilled, so the Reactive property raises one
        // change.
        Matches = new ObservableCollection<PropertyMatchRow>(rows.Select(r => new PropertyMatchRow(r)));
        HasMatches = Matches.Count > 0;
    }

    /// <summary>Blanks the inputs, persists the empty criteria, clears the results — PB-L.</summary>
    private async Task ClearCriteriaAsync()
    {
        BudgetMin = null;
        BudgetMax = null;
        PreferredKind = null;
        MinSize = null;
        // Scopes[0] is Any once loaded; before the load the list is empty and the scope becomes
        // null.
        Scope = Scopes.Count > 0 ? Scopes[0] : null;
        // Going through SaveAndSearchAsync persists the empty criteria, shows errors and sets
        // IsSearching.
        await SaveAndSearchAsync();
    }

    /// <summary>Opens the match's source property in its module; a no-op when that module can't open it.</summary>
    private async Task OpenPropertyAsync(PropertyMatchRow row)
    {
        if (row == null) return;
        // Every kind not listed here opens as an apartment.
        var entityCode = row.Dto.Kind switch
        {
            PropertyKind.Local => "local",
            PropertyKind.Parking => "parking",
            PropertyKind.Listing => "listing",
            _ => "apartment"
        };
        // When the module can't open this entity, no error is shown and the click does nothing.
        if (!_entityUi.CanOpen(entityCode)) return;
        try { await _entityUi.OpenDetailAsync(new EntityRef(entityCode, row.Dto.PropertyId)); }
        catch (Exception ex) { DisplayError(ex.Message); }
    }
}
