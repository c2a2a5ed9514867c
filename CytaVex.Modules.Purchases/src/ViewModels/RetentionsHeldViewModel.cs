/*
 * Fetches every held retention in one call and resolves carrier names in a single batch. It builds
 * display rows and a summary of the retained and at-risk amounts, then keeps the full list in
 * memory. Search and paging never call the server again: Slice filters that list and cuts out the
 * current page. Search changes are throttled and reset the view to page 1. The base class's load
 * hook re-fetches, while its page hook only re-slices. A row command opens the supplier's detail
 * view when the entity UI allows it.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Carriers;
using CytaVex.Formatting;
using CytaVex.Modularity;
using CytaVex.Purchases;
using CytaVex.Apps.MVVM.Services.Localization;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Purchases.ViewModels;

// The list of held retentions; a row opens its supplier.
public class RetentionsHeldViewModel : PagedListViewModelBase, IRoutableViewModel
{
    public IScreen? HostScreen { get; }
    public string UrlPathSegment => Guid.NewGuid().ToString().Substring(0, 5);

    private readonly IWorkSituationAppService _situations;
    private readonly ICarrierRegistry _carriers;
    private readonly IEntityUi _entityUi;

    // The retained orders, names already resolved; the list pages locally.
    private List<HeldRetentionRow> _all = new();

    [Reactive] public string Search { get; set; } = string.Empty;
    [Reactive] public ObservableCollection<HeldRetentionRow> Rows { get; set; } = new();
    /// <summary>
    /// Computed from Rows, so Slice raises it after each new slice.
    /// </summary>
    public bool HasRows => Rows.Count > 0;
    [Reactive] public string SummaryText { get; set; } = string.Empty;
    [Reactive] public string ErrorMessage { get; set; } = string.Empty;
    /// <summary>
    /// Computed, so LoadAsync raises it on both the success and the failure path.
    /// </summary>
    public bool HasError => !string.IsNullOrWhiteSpace(ErrorMessage);

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<HeldRetentionRow, Unit> OpenSupplierCommand { get; }

    public RetentionsHeldViewModel(
        IWorkSituationAppService situations,
        ICarrierRegistry carriers,
        IEntityUi entityUi,
        IScreen? screen = null)
    {
        _situations = situations;
        _carriers = carriers;
        _entityUi = entityUi;
        HostScreen = screen;

        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        OpenSupplierCommand = ReactiveCommand.CreateFromTask<HeldRetentionRow>(async row =>
        {
            // Does nothing for a null row or when the "supplier" entity cannot be opened.
            if (row is null || !_entityUi.CanOpen("supplier")) return;
            await _entityUi.OpenDetailAsync(new EntityRef("supplier", row.Dto.SupplierId));
        });
        // Skip(1) drops the value emitted on subscription. Throttle waits for a 150 ms pause in
        // typing. ObserveOn moves the slice back to the main thread before Rows is replaced.
        // Returning to page 1 shows the new matches from the top.
        this.WhenAnyValue(x => x.Search).Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(150))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => { CurrentPage = 1; Slice(); });
        BeginLoading();
    }

    /// <summary>
    /// A full load re-fetches from the service; a page change only re-slices the list already in
    /// memory, as LoadPageAsync below shows.
    /// </summary>
    protected override System.Threading.Tasks.Task OnLoadAsync() => LoadAsync();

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
            // Clears any earlier error before the fetch, so a successful retry hides it.
            ErrorMessage = string.Empty;
            var held = await _situations.GetHeldRetentionsAsync();
            // Carrier names resolved, once per carrier.
            var names = await _carriers.NamesAsync(held.Where(h => h.Carrier is not null)
                .Select(h => h.Carrier!.Value).Distinct().ToList());
            _all = held.Select(h => new HeldRetentionRow(
                h, h.Carrier is { } c && names.TryGetValue(c, out var n) ? n : "—")).ToList();
            var retained = _all.Sum(r => r.Held);
            // At-risk counts only rows with no final acceptance date; for example, held amounts of
            // 1000 and 500, with only the second lacking the date, give 1500 retained and 500 at
            // risk.
            var atRisk = _all.Where(r => r.Dto.FinalAcceptanceDate is null).Sum(r => r.Held);
            SummaryText = string.Format(LanguageLocalizer.Instance["RetentionsSummaryFormat"], Money.Exact(retained), Money.Exact(atRisk));
            Slice();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Chargement des retenues détenues");
            // The exception message serves as the localization key for both the error banner and
            // the load error.
            ErrorMessage = LanguageLocalizer.Instance[ex.Message];
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }
        this.RaisePropertyChanged(nameof(HasError));
    }

    // The visible slice: the search narrows the local list, and the pager
    // counts and moves over what it kept.
    private void Slice()
    {
        // A blank or whitespace-only search keeps the whole list. Otherwise the trimmed text is
        // matched case-insensitively, in the current culture, against supplier, carrier and order
        // number.
        var matched = string.IsNullOrWhiteSpace(Search)
            ? _all
            : _all.Where(r => r.SupplierName.Contains(Search.Trim(), StringComparison.CurrentCultureIgnoreCase)
                || r.CarrierName.Contains(Search.Trim(), StringComparison.CurrentCultureIgnoreCase)
                || r.OrderNumber.Contains(Search.Trim(), StringComparison.CurrentCultureIgnoreCase)).ToList();
        // When the filter shrinks below the current offset, say a skip of 40 with 15 matches, the
        // page goes back to 1 and the skip count is read again on the next line.
        if (CurrentPage > 1 && PageSkipCount >= matched.Count) CurrentPage = 1;
        var slice = matched.Skip(PageSkipCount).Take(PageSize).ToList();
        Rows = new ObservableCollection<HeldRetentionRow>(slice);
        // The pager totals count the filtered matches, not the full list.
        UpdatePagingTotals(matched.Count, slice.Count);
        this.RaisePropertyChanged(nameof(HasRows));
    }
}

// A row resolved for the display: carrier name next to the order, the held
// amount (total retained less every release booked) and the due date.
public sealed class HeldRetentionRow
{
    public HeldRetentionRow(HeldRetentionDto dto, string carrierName)
    {
        Dto = dto;
        CarrierName = carrierName;
    }

    public HeldRetentionDto Dto { get; }
    public string OrderNumber => Dto.OrderNumber;
    public string SupplierName => Dto.SupplierName;
    public string CarrierName { get; }
    /// <summary>
    /// For example, 1200 retained with 300 released leaves 900 held.
    /// </summary>
    public decimal Held => Dto.RetainedTotal - Dto.ReleasedAmount;
    public string HeldText => Money.Exact(Held);
    public string FinalAcceptanceText => Dto.FinalAcceptanceDate is { } d
        ? FrenchTypography.ShortDate(d)
        : global::CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance["RetentionNoFinalAcceptance"];
    public string ReleaseText => Dto.ReleaseDueDate is { } d
        ? FrenchTypography.ShortDate(d)
        : "—";
    /// <summary>
    /// The label follows the HasReleaseDue flag alone, not whether ReleaseDueDate is set.
    /// </summary>
    public string DueLabel => global::CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance[Dto.HasReleaseDue
        ? "RetentionDueScheduled"
        : "RetentionDueMissing"];
    // The colour band: gold without a scheduled release, green with one.
    public string DueBrushKey => Dto.HasReleaseDue ? "GreenBrush" : "GoldBrush";
}
