/*
 * View model for the list of framework purchase contracts. LoadAsync fetches every contract from
 * the service, optionally including closed ones, into _all. It then computes the summary of active
 * contracts and calls Slice. Slice filters _all by the search text and cuts out the current page
 * on the client. Changes to Search or IncludeClosed trigger a throttled full reload. Opening a row
 * or adding a new one shows the editor slide-in and reloads once it closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Purchases;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace CytaVex.Modules.Purchases.ViewModels;

/// <summary>
/// Liste des contrats cadres d'achat :
/// reste disponible, proximité du plafond, recherche, ouverture en slide-in
/// (création ou modification).
/// </summary>
public class FrameworkContractsViewModel : PagedListViewModelBase, IRoutableViewModel
{
    private readonly IFrameworkContractService _contracts;
    /// <summary>
    /// Holds the full result of the last load. Search filtering and paging both work on this copy
    /// without calling the service again.
    /// </summary>
    private List<FrameworkContractDto> _all = new();

    protected override IReadOnlyCollection<string> WatchedEntities => new[] { "FrameworkContract" };

    public FrameworkContractsViewModel(IFrameworkContractService contracts, IScreen? screen = null)
    {
        _contracts = contracts;
        HostScreen = screen;

        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        AddCommand = ReactiveCommand.CreateFromTask(() => OpenAsync(null));
        // A null row passes null to OpenAsync, which opens the editor in create mode just like
        // AddCommand.
        OpenCommand = ReactiveCommand.CreateFromTask<FrameworkContractRow>(row => OpenAsync(row?.Dto));

        // Skip(1) ignores the values emitted at subscription, so the first load comes from
        // BeginLoading only. The 200 ms throttle means typing "abc" quickly triggers one reload,
        // 200 ms after the last key. Note that a search change reloads from the service rather
        // than only calling Slice.
        this.WhenAnyValue(x => x.Search, x => x.IncludeClosed)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(200))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => LoadAsync());
        CurrentPage = 1;
        BeginLoading();
    }

    public string UrlPathSegment => "framework-contracts";
    public IScreen HostScreen { get; }

    [Reactive]
    public System.Collections.ObjectModel.ObservableCollection<FrameworkContractRow> Rows { get; set; } = new();

    [Reactive] public string Search { get; set; } = string.Empty;
    [Reactive] public bool IncludeClosed { get; set; }
    [Reactive] public string ErrorMessage { get; set; } = string.Empty;
    public bool HasError => !string.IsNullOrEmpty(ErrorMessage);
    public bool HasRows => Rows.Count > 0;
    /// <summary>Nombre de contrats actifs, reste disponible total et nombre de contrats proches du plafond.</summary>
    [Reactive] public string SummaryText { get; set; } = string.Empty;

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<Unit, Unit> AddCommand { get; }
    public ReactiveCommand<FrameworkContractRow, Unit> OpenCommand { get; }

    protected override Task OnLoadAsync() => LoadAsync();

    /// <summary>La pagination et le filtre textuel s'appliquent côté client
    /// sur la liste déjà chargée.</summary>
    protected override Task LoadPageAsync()
    {
        Slice();
        return Task.CompletedTask;
    }

    private async Task LoadAsync()
    {
        ClearLoadError();
        try
        {
            ErrorMessage = string.Empty;
            _all = await _contracts.GetAllAsync(IncludeClosed);
            // A new load always restarts at page 1, so a stale page number is not applied to a
            // different list.
            CurrentPage = 1;
            Slice();

            // The summary counts only Active contracts and ignores the search text. For example,
            // two active contracts with 1000 and 500 remaining, one of them near its ceiling, give
            // a count of 2, a total of 1500 and 1 near the ceiling.
            var active = _all.Where(c => c.Status == FrameworkContractStatus.Active).ToList();
            SummaryText = string.Format(LanguageLocalizer.Instance["FrameworkSummaryFormat"], active.Count,
                Money.Format(active.Sum(c => c.Remaining)), active.Count(c => c.IsNearCeiling));
        }
        catch (System.Exception ex)
        {
            ErrorMessage = LanguageLocalizer.Instance[ex.Message];
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }
        // This runs after both the success and the failure path, so HasError follows ErrorMessage
        // either way.
        this.RaisePropertyChanged(nameof(HasError));
    }

    private void Slice()
    {
        // A null or whitespace-only Search counts as no filter, so the whole of _all is paged.
        var needle = Search?.Trim() ?? string.Empty;
        var list = needle.Length == 0 ? _all : _all.Where(c =>
            c.Subject.Contains(needle, StringComparison.CurrentCultureIgnoreCase) ||
            c.SupplierName.Contains(needle, StringComparison.CurrentCultureIgnoreCase) ||
            c.Number.Contains(needle, StringComparison.CurrentCultureIgnoreCase)).ToList();
        // If the current page starts at or past the end of the filtered list, paging falls back to
        // page 1. For example, a skip of 40 with only 25 matches would otherwise show an empty
        // page.
        if (CurrentPage > 1 && PageSkipCount >= list.Count) CurrentPage = 1;
        var page = list.Skip(PageSkipCount).Take(PageSize).ToList();
        Rows = new System.Collections.ObjectModel.ObservableCollection<FrameworkContractRow>(
            page.Select(c => new FrameworkContractRow(c)));
        // The base class receives both the filtered total and the size of this page, not the count
        // of _all.
        UpdatePagingTotals(list.Count, page.Count);
        this.RaisePropertyChanged(nameof(HasRows));
    }

    private async Task OpenAsync(FrameworkContractDto? contract)
    {
        var vm = (AddEditFrameworkContractViewModel)ApplicationServiceProvider
            .CreateInstance(typeof(AddEditFrameworkContractViewModel), new object[] { new FrameworkContractEditorContext(contract) });
        await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditFrameworkContractViewModel>(vm, false, false, true, true);
        // The list is reloaded after the slide-in closes, whether or not the editor saved
        // anything.
        await LoadAsync();
    }
}

/// <summary>
/// A null Edit means the editor creates a new contract. Otherwise it edits the given one.
/// </summary>
public sealed record FrameworkContractEditorContext(FrameworkContractDto? Edit = null);
