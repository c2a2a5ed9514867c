/*
 * Shows one client's deals as a sortable, paged list with the total value of the open deals, and
 * reopens the data after any detail, editor, stage or delete action. LoadAsync fetches every deal
 * for the client into _all, and Slice orders and pages that in-memory list into Deals. The
 * navigation commands share one semaphore, so only one of them runs at a time. Each of these
 * commands reloads from the service only when its screen reports a result.
 */
using System.Reactive;
using System.Collections.ObjectModel;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.VisualTree;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Export;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Crm;
using CytaVex.Crm.Dtos;
using CytaVex.Lists;
using CytaVex.Modularity;

namespace CytaVex.Apps.Module.Crm.ViewModels;
public class ClientDealsViewModel : PagedListViewModelBase
{
    private readonly IDealAppService _deals;
    private readonly IEntityUi _entityUi;
    private readonly Guid _clientId;
    // Serialises navigation against double-click latency.
    private readonly SemaphoreSlim _navigationLock = new(1, 1);
    protected override IReadOnlyCollection<string> WatchedEntities => ["Deal"];

    /// <summary>
    /// Holds the full unpaged list for the client; only Slice turns it into the visible Deals page.
    /// </summary>
    private List<DealRow> _all = [];

    public ClientDealsViewModel(IDealAppService deals, IEntityUi entityUi, Guid clientId)
    {
        _deals = deals;
        _entityUi = entityUi;
        _clientId = clientId;

        Columns = DeclareColumns();
        OpenCommand = ReactiveCommand.CreateFromTask<DealRow>(OpenDealAsync);
        NewDealCommand = ReactiveCommand.CreateFromTask(() => OpenEditorAsync(null));
        EditDealCommand = ReactiveCommand.CreateFromTask<DealRow>(row => OpenEditorAsync(row));
        MoveStageCommand = ReactiveCommand.CreateFromTask<DealRow>(OpenMoveStageAsync);
        DeleteCommand = ReactiveCommand.CreateFromTask<DealRow>(DeleteAsync);
        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);

        BeginLoading();
    }

    public ReactiveCommand<DealRow, Unit> OpenCommand { get; }
    public ReactiveCommand<Unit, Unit> NewDealCommand { get; }
    public ReactiveCommand<DealRow, Unit> EditDealCommand { get; }
    public ReactiveCommand<DealRow, Unit> MoveStageCommand { get; }
    public ReactiveCommand<DealRow, Unit> DeleteCommand { get; }
    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }

    [Reactive]
    public ObservableCollection<DealRow> Deals { get; set; } = [];
    /// <summary>
    /// Counts all of the client's deals, not the current page, and is raised by hand in Slice
    /// because it is a computed getter.
    /// </summary>
    public bool HasDeals => _all.Count > 0;

    [Reactive] public string OpenValueText { get; set; } = string.Empty;

    /// <summary>
    /// Every page change refetches the client's deals from the service before slicing.
    /// </summary>
    protected override Task LoadPageAsync() => LoadAsync();

    private async Task LoadAsync()
    {
        ClearLoadError();
        try
        {
            var deals = await _deals.GetForClientAsync(_clientId);
            _all = deals.Select(deal => new DealRow(deal)).ToList();
            // A null Amount counts as zero, so open rows of 1000, null and 250 give
            // Money.Format(1250).
            OpenValueText = Money.Format(_all.Where(row => row.IsOpen).Sum(row => row.Dto.Amount ?? 0m));
            Slice();
        }
        catch (Exception ex) { DisplayLoadError(LanguageLocalizer.Instance[ex.Message]); }
    }

    private void Slice()
    {
        // Filter-sensitive count: Order runs before the skip/take slice.
        var source = Order(_all);
        // If a page is set past the end, for example a skip of 20 over 15 rows, the view falls
        // back to page 1 instead of showing an empty page.
        if (CurrentPage > 1 && PageSkipCount >= source.Count) CurrentPage = 1;
        var page = source.Skip(PageSkipCount).Take(PageSize).ToList();
        Deals = new ObservableCollection<DealRow>(page);
        UpdatePagingTotals(source.Count, page.Count);
        this.RaisePropertyChanged(nameof(HasDeals));
    }

    // Whitelisted against DealRow getters.
    private List<DealRow> Order(List<DealRow> rows)
    {
        // With no effective sort, rows keep the order the service returned.
        var sort = Columns.EffectiveSort;
        if (sort is null) return rows;
        var desc = sort.IsDescending;
        // A null ExpectedCloseDate becomes DateTime.MaxValue, so undated deals sort last in
        // ascending order and first in descending order. Any key not listed here, including
        // "Created", sorts by CreationTime.
        return sort.Key switch
        {
            "Title" => desc ? rows.OrderByDescending(row => row.Title).ToList() : rows.OrderBy(row => row.Title).ToList(),
            "Property" => desc ? rows.OrderByDescending(row => row.PropertyName).ToList() : rows.OrderBy(row => row.PropertyName).ToList(),
            "Stage" => desc ? rows.OrderByDescending(row => row.Dto.Stage).ToList() : rows.OrderBy(row => row.Dto.Stage).ToList(),
            "Amount" => desc ? rows.OrderByDescending(row => row.Dto.Amount ?? 0m).ToList() : rows.OrderBy(row => row.Dto.Amount ?? 0m).ToList(),
            "ExpectedClose" => desc ? rows.OrderByDescending(row => row.Dto.ExpectedCloseDate ?? DateTime.MaxValue).ToList() : rows.OrderBy(row => row.Dto.ExpectedCloseDate ?? DateTime.MaxValue).ToList(),
            _ => desc ? rows.OrderByDescending(row => row.Dto.CreationTime).ToList() : rows.OrderBy(row => row.Dto.CreationTime).ToList()
        };
    }

    // Opens the detail through the entity router; returning = the deal may have moved stage.
    private async Task OpenDealAsync(DealRow row)
    {
        if (row is null || !_entityUi.CanOpen("deal")) return;
        if (!await _navigationLock.WaitAsync(0)) return;
        try
        {
            await _entityUi.OpenDetailAsync(new EntityRef("deal", row.Dto.Id));
            // The list is reloaded after the detail closes, because the deal may have been edited
            // while it was open.
            await LoadAsync();
        }
        catch (Exception ex) { DisplayError(ex.Message); }
        finally { _navigationLock.Release(); }
    }

    private async Task OpenEditorAsync(DealRow? edit)
    {
        if (!await _navigationLock.WaitAsync(0)) return;
        try
        {
            // A null row means a new deal, so only the client id is passed. An existing row passes
            // its Dto and no client id.
            var context = new DealEditorContext(edit?.Dto, edit is null ? _clientId : null);
            var editor = (AddEditDealViewModel)ApplicationServiceProvider.CreateInstance(typeof(AddEditDealViewModel), [context]);
            // A null result from the sliding panel means it was dismissed, so no reload happens.
            if (await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditDealViewModel>(editor) is null) return;
            await LoadAsync();
        }
        finally { _navigationLock.Release(); }
    }

    private async Task OpenMoveStageAsync(DealRow row)
    {
        if (row is null) return;
        if (!await _navigationLock.WaitAsync(0)) return;
        try
        {
            // The stage mover gets the row's Dto as its only constructor argument.
            var move = (MoveDealStageViewModel)ApplicationServiceProvider.CreateInstance(typeof(MoveDealStageViewModel), [row.Dto]);
            if (await SlidingContentService.Instance.OpenSlidingContentAsync<MoveDealStageViewModel>(move) is null) return;
            await LoadAsync();
        }
        finally { _navigationLock.Release(); }
    }

    // Confirms before the soft-delete — deals must not vanish on a single stray click.
    private async Task DeleteAsync(DealRow row)
    {
        if (row is null) return;
        // The delete call runs inside AskAsync, and the list reloads only when that returns true.
        if (await ConfirmedDeletion.AskAsync(
                string.Format(LanguageLocalizer.Instance["DealDeleteConfirmFormat"], row.Title),
                () => _deals.DeleteAsync(row.Dto.Id)))
            await LoadAsync();
    }

    /// <summary>
    /// Each column key except "Created" has its own branch in Order; "Created" falls to the
    /// CreationTime default there.
    /// </summary>
    private static ListColumnSet DeclareColumns() => new("ClientDeals", "Created", true,
    [
        new("Title", "Title", true, true, true),
        new("Property", "Property", true, false, true),
        new("ExpectedClose", "ExpectedClose", true, false, true),
        new("Amount", "Amount", true, false, true),
        new("Stage", "Stage", true, false, true)
    ]);
}
