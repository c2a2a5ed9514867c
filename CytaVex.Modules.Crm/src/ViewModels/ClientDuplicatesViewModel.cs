/*
 * Runs a duplicate-client scan, shows the matched groups in pages with a text filter, and lets the
 * user merge a group into one chosen client. LoadAsync wraps each returned group in a
 * DuplicateGroupRow, which gives it a fresh Guid and tags each of its candidate rows with that id.
 * ApplyFilter then keeps the groups where any candidate matches the search text and slices that
 * list by page. KeepAsync finds the chosen candidate's group on the current page by that id. After
 * a confirmed merge it rescans. ExportAsync writes the whole filtered set, not only the visible
 * page.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Collections.ObjectModel;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Export;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Crm;
using CytaVex.Modularity;

namespace CytaVex.Apps.Module.Crm.ViewModels;
// One candidate on the scan screen, tagged with the group it belongs to.
public sealed class DuplicateCandidateRow
{
    public DuplicateCandidateRow(CytaVex.Crm.DuplicateCandidateDto dto, Guid groupId)
    {
        Dto = dto;
        GroupId = groupId;
    }

    public CytaVex.Crm.DuplicateCandidateDto Dto { get; }
    public Guid GroupId { get; }

    public string FullName => Dto.FullName;
    public string? Phone => Dto.Phone;
    public string? Email => Dto.Email;
    /// <summary>
    /// Whitespace-only email counts as absent.
    /// </summary>
    public bool HasEmail => !string.IsNullOrWhiteSpace(Dto.Email);

    public string CreatedText => Dto.CreationTime.ToString("dd MMM yyyy", LanguageLocalizer.Instance.Culture);

    /// <summary>
    /// Activities and properties always appear, while deals, quotes and invoices are added only
    /// when non-zero. For example, 3 interactions, 1 property, 0 deals and 2 quotes give three
    /// parts joined by " · ".
    /// </summary>
    public string HistoryText =>
        Plural.Format(Dto.Interactions, "CountActivityOne", "CountActivityMany") + " · " +
        Plural.Format(Dto.Properties, "CountPropertyOne", "CountPropertyMany") +
        (Dto.Deals > 0 ? " · " + Plural.Format(Dto.Deals, "CountDealOne", "CountDealMany") : "") +
        (Dto.Quotes > 0 ? " · " + Plural.Format(Dto.Quotes, "CountQuoteOne", "CountQuoteMany") : "") +
        (Dto.Invoices > 0 ? " · " + Plural.Format(Dto.Invoices, "CountInvoiceOne", "CountInvoiceMany") : "");
}

public sealed class DuplicateGroupRow
{
    public DuplicateGroupRow(CytaVex.Crm.DuplicateGroupDto dto)
    {
        // A new id is made on every construction, so each rescan gives groups new ids. The id
        // exists only to link candidates back to their group.
        Id = Guid.NewGuid();
        Dto = dto;
        Candidates = new ObservableCollection<DuplicateCandidateRow>(
            dto.Candidates.Select(c => new DuplicateCandidateRow(c, Id)));
    }

    public Guid Id { get; }
    public CytaVex.Crm.DuplicateGroupDto Dto { get; }
    public ObservableCollection<DuplicateCandidateRow> Candidates { get; }

    // Localised label for the field the group matched on, no format string.
    public string MatchedOnText => LanguageLocalizer.Instance["MatchedOn" + Dto.MatchedOn];
    public string MatchedValue => Dto.MatchedValue;
}

public class ClientDuplicatesViewModel : PagedListViewModelBase, IRoutableViewModel
{
    private readonly IClientDuplicateAppService _duplicates;
    private readonly IEntityUi _entityUi;
    private List<DuplicateGroupRow> _allGroups = [];
    private List<DuplicateGroupRow> _filtered = [];

    public ClientDuplicatesViewModel(IClientDuplicateAppService duplicates, IEntityUi entityUi, IScreen? screen = null)
    {
        _duplicates = duplicates;
        _entityUi = entityUi;
        HostScreen = screen;

        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        KeepThisCommand = ReactiveCommand.CreateFromTask<DuplicateCandidateRow>(KeepAsync);
        OpenClientCommand = ReactiveCommand.CreateFromTask<DuplicateCandidateRow>(OpenAsync);
        ExportCommand = ReactiveCommand.CreateFromTask(ExportAsync);

        // Skip(1) ignores the value emitted at subscription. Throttle emits on a background
        // scheduler by default, so ObserveOn brings ApplyFilter back to the UI thread before it
        // replaces Groups.
        this.WhenAnyValue(x => x.SearchText)
            .Skip(1).Throttle(TimeSpan.FromMilliseconds(200)).ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => ApplyFilter());

        BeginLoading();
    }

    public IScreen? HostScreen { get; }
    public string UrlPathSegment => Guid.NewGuid().ToString().Substring(0, 5);

    [Reactive] public ObservableCollection<DuplicateGroupRow> Groups { get; set; } = new();
    [Reactive] public bool HasGroups { get; set; }
    [Reactive] public bool IsBusy { get; set; }
    [Reactive] public string SearchText { get; set; } = string.Empty;

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<DuplicateCandidateRow, Unit> KeepThisCommand { get; }
    public ReactiveCommand<DuplicateCandidateRow, Unit> OpenClientCommand { get; }
    public ReactiveCommand<Unit, Unit> ExportCommand { get; }

    protected override async Task OnLoadAsync() => await LoadAsync();

    protected override Task LoadPageAsync()
    {
        // The scan is local; "loading the page" is pure slicing.
        ApplyFilter();
        return Task.CompletedTask;
    }

    private async Task LoadAsync()
    {
        ClearLoadError();
        try
        {
            var dtos = await _duplicates.FindDuplicatesAsync();
            // Replaces all group rows, and so all group ids, on each scan.
            _allGroups = dtos.ConvertAll(g => new DuplicateGroupRow(g));
            ApplyFilter();
        }
        catch (Exception ex)
        {
            DisplayError(ex.Message);
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }
    }

    private void ApplyFilter()
    {
        // Filter the groups on the visible fields, and drop group header by group header so a
        // surviving group never leaves an empty header behind on a page. Count is groups.
        var text = SearchText?.Trim();
        // A null, empty or whitespace-only search shows every group. Otherwise a group stays whole
        // when any one of its candidates matches on name, phone or email.
        _filtered = string.IsNullOrEmpty(text)
            ? _allGroups
            : _allGroups.Where(g => g.Candidates.Any(c =>
                Contains(c.FullName, text) || Contains(c.Phone, text) || Contains(c.Email, text))).ToList();

        // A filter that shrinks the list below the current page's skip count sends the view back
        // to page 1.
        if (CurrentPage > 1 && PageSkipCount >= _filtered.Count) CurrentPage = 1;
        var page = _filtered.Skip(PageSkipCount).Take(PageSize).ToList();
        Groups = new ObservableCollection<DuplicateGroupRow>(page);
        // HasGroups reflects the filtered total, so a search with no hits reports no groups even
        // when the scan found some.
        HasGroups = _filtered.Count > 0;
        UpdatePagingTotals(_filtered.Count, page.Count);
    }

    private static bool Contains(string? value, string text) =>
        !string.IsNullOrEmpty(value) && value.Contains(text, StringComparison.CurrentCultureIgnoreCase);

    private async Task ExportAsync()
    {
        // Export the current filtered set as flat rows, one line per candidate.
        try
        {
            // Each value array lines up with the header names by position. MatchedOn is written as
            // the raw Dto value, not the localised label.
            await CsvExporter.ExportAsync(
                "duplicate-clients",
                ["MatchedOn", "Value", "Client", "Phone", "Email", "Created", "Interactions", "Properties", "Deals", "Quotes", "Invoices"],
                _filtered.SelectMany(g => g.Candidates.Select(c => (IReadOnlyList<object?>)new object?[]
                {
                    g.Dto.MatchedOn, g.MatchedValue, c.FullName, c.Phone, c.Email, c.Dto.CreationTime,
                    c.Dto.Interactions, c.Dto.Properties, c.Dto.Deals, c.Dto.Quotes, c.Dto.Invoices
                })).ToList());
        }
        catch (Exception ex)
        {
            DisplayError(ex.Message);
        }
    }

    // Confirmed first — one click merges client records.
    private async Task KeepAsync(DuplicateCandidateRow row)
    {
        // IsBusy blocks a second merge while one is still running.
        if (row is null || IsBusy) return;
        // Only groups on the current page are searched, which is where the clicked row came from.
        var group = Groups.FirstOrDefault(g => g.Id == row.GroupId);
        if (group is null) return;
        // Candidates are compared by ClientId, so the kept client is excluded even if its row
        // appears twice.
        var others = group.Candidates.Where(c => c.Dto.ClientId != row.Dto.ClientId).ToList();
        if (others.Count == 0) return;

        // The confirmation window needs a desktop main window as its owner, so with any other
        // lifetime the action does nothing.
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime)
            return;
        var dialog = new ConfirmationWindow
        {
            DataContext = new ConfirmationViewModel(
                async () =>
                {
                    IsBusy = true;
                    try
                    {
                        // Merges run one at a time, each passing the kept client's id first.
                        // Keeping B in a group of A, B and C calls MergeAsync(B, A) and then
                        // MergeAsync(B, C).
                        foreach (var other in others)
                            await _duplicates.MergeAsync(row.Dto.ClientId, other.Dto.ClientId);
                        // The rescan rebuilds the groups, so merged clients drop out of the list.
                        await LoadAsync();
                    }
                    finally { IsBusy = false; }
                },
                LanguageLocalizer.Instance["DuplicateMergeConfirm"],
                ConfirmationNature.Save,
                LanguageLocalizer.Instance["Merge"])
        };
        await dialog.ShowDialog(lifetime.MainWindow);
    }

    private async Task OpenAsync(DuplicateCandidateRow row)
    {
        // Nothing happens when the router refuses client detail. Errors from the detail screen are
        // shown rather than thrown.
        if (row is null || !_entityUi.CanOpen("client")) return;
        try { await _entityUi.OpenDetailAsync(new EntityRef("client", row.Dto.ClientId)); }
        catch (Exception ex) { DisplayError(ex.Message); }
    }
}
