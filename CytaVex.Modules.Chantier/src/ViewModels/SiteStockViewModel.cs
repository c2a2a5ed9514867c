/*
 * Loads the site list from construction progress, then the stock lines and recent movements for
 * the selected site, or for every site when none is selected, and filters and pages them in
 * memory. Changing the site resets to page 1 and reloads from the service. Changing the search
 * text, after a 150 ms throttle, only re-slices the cached list. Each panel command opens a
 * sliding panel built with the current site context and reloads once that call completes. A
 * version counter makes an older load stop without writing results once a newer load has started.
 */
using System.Collections.Generic;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Chantier;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System;
using System.Linq;

namespace CytaVex.Modules.Chantier.ViewModels;

/// <summary>
/// Cockpit de stock chantier : vue du matériel présent sur les chantiers,
/// entrées, sorties, ajustements d'inventaire et transferts, avec recherche
/// et liste paginée.
/// </summary>
public class SiteStockViewModel : PagedListViewModelBase, IRoutableViewModel
{
  private readonly IConstructionAppService _construction;
  private readonly ISiteStockService _stock;
  private readonly ISiteStockDocumentService _documents;
  /// <summary>
  /// Unfiltered stock from the last completed load. Slice filters and pages this list without
  /// calling the service again.
  /// </summary>
  private List<StockLine> _all = [];
  /// <summary>
  /// Incremented by every LoadAsync call. A load keeps its own value and compares it after each
  /// await to find out whether a newer load has started.
  /// </summary>
  private int _loadVersion;

  public SiteStockViewModel(IConstructionAppService construction, ISiteStockService stock,
      ISiteStockDocumentService documents, IScreen? screen = null)
  {
    _construction = construction;
    _stock = stock;
    _documents = documents;
    HostScreen = screen!;

    RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
    EntryCommand = ReactiveCommand.CreateFromTask(() => OpenPanelAsync<StockEntryViewModel>());
    ExitCommand = ReactiveCommand.CreateFromTask(() => OpenPanelAsync<StockExitViewModel>());
    AdjustCommand = ReactiveCommand.CreateFromTask(() => OpenPanelAsync<StockAdjustViewModel>());
    TransferCommand = ReactiveCommand.CreateFromTask(() => OpenPanelAsync<StockTransferViewModel>());
    PrintCommand = ReactiveCommand.CreateFromTask(PrintAsync);

    // Skip(1) ignores the value emitted on subscription, so building the view model does not start
    // a load of its own. HasSite and IsAllSites are computed properties, so they must be raised by
    // hand.
    this.WhenAnyValue(x => x.SelectedSite).Skip(1).Subscribe(site =>
    {
      this.RaisePropertyChanged(nameof(HasSite));
      this.RaisePropertyChanged(nameof(IsAllSites));
      CurrentPage = 1;
      _ = LoadAsync();
    });
    // Throttle emits off the UI thread, so ObserveOn moves Slice back to the main scheduler before
    // it assigns Rows.
    this.WhenAnyValue(x => x.Search).Skip(1)
        .Throttle(TimeSpan.FromMilliseconds(150))
        .ObserveOn(RxApp.MainThreadScheduler)
        .Subscribe(_ => Slice());

    BeginLoading();
  }

  public IScreen HostScreen { get; }
  /// <summary>
  /// Each read returns a new five-character fragment of a fresh GUID.
  /// </summary>
  public string UrlPathSegment => Guid.NewGuid().ToString()[..5];

  [Reactive] public List<SiteOption> Sites { get; set; } = [];
  [Reactive] public SiteOption? SelectedSite { get; set; }
  public bool HasSite => SelectedSite is not null;
  /// <summary>Aucun chantier sélectionné : vue d'ensemble du stock chez tous les chantiers.</summary>
  public bool IsAllSites => SelectedSite is null;

  // ---- filtres actifs + liste paginée ----
  [Reactive] public string Search { get; set; } = string.Empty;
  [Reactive] public List<StockLine> Rows { get; set; } = [];
  public bool HasRows => Rows.Count > 0;
  [Reactive] public List<MovementLine> Movements { get; set; } = [];
  public bool HasMovements => Movements.Count > 0;
  [Reactive] public string TotalText { get; set; } = string.Empty;

  public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
  public ReactiveCommand<Unit, Unit> EntryCommand { get; }
  public ReactiveCommand<Unit, Unit> ExitCommand { get; }
  public ReactiveCommand<Unit, Unit> AdjustCommand { get; }
  public ReactiveCommand<Unit, Unit> TransferCommand { get; }
  public ReactiveCommand<Unit, Unit> PrintCommand { get; }

  protected override async Task OnLoadAsync()
  {
    var rows = await _construction.GetAllProgressAsync();
    // Progress rows without a Carrier cannot be addressed by the stock service, so they are
    // dropped. Sites is assigned before the first LoadAsync, so panels opened afterwards receive
    // the full list.
    Sites = rows
        .Where(r => r.Carrier is not null)
        .Select(r => new SiteOption(r.Carrier!.Value, r.SiteName))
        .OrderBy(s => s.Name).ToList();
    await LoadAsync();
  }

  protected override Task ReportLoadFailureAsync(Exception exception)
  {
    AppLog.Error(exception, "Chargement des chantiers du stock");
    DisplayLoadError(LanguageLocalizer.Instance[exception.Message]);
    return Task.CompletedTask;
  }

  private async Task LoadAsync()
  {
    ClearLoadError();
    try
    {
      var site = SelectedSite;
      // Example: load A captures 1, then the user picks a site and load B captures 2. When A
      // resumes, 1 != 2, so A returns and does not overwrite B's data.
      var version = ++_loadVersion;
      var stock = site is null
          ? await _stock.GetAllStockAsync()
          : await _stock.GetStockAsync(site.Carrier);
      if (version != _loadVersion) return;
      _all = stock.Select(dto => new StockLine(dto)).ToList();
      // Only the all-sites call passes a limit. The per-site call does not, so Take(30) caps both
      // cases.
      var movements = site is null
          ? await _stock.GetAllMovementsAsync(30)
          : await _stock.GetMovementsAsync(site.Carrier);
      if (version != _loadVersion) return;
      Movements = movements.Take(30).Select(dto => new MovementLine(dto)).ToList();
      // The total is summed over _all, so it ignores the search text and the current page.
      TotalText = string.Format(
          LanguageLocalizer.Instance["StockTotalFormat"], Money.Format(_all.Sum(line => line.Dto.Value)));
      Slice();
      this.RaisePropertyChanged(nameof(HasMovements));
      this.RaisePropertyChanged(nameof(HasSite));
      this.RaisePropertyChanged(nameof(IsAllSites));
    }
    catch (Exception ex)
    {
      AppLog.Error(ex, "Chargement du stock chantier");
      DisplayError(LanguageLocalizer.Instance[ex.Message]);
      DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
    }
  }

  protected override Task LoadPageAsync()
  {
    Slice();
    return Task.CompletedTask;
  }

  private void Slice()
  {
    var search = Search.Trim();
    var filtered = search.Length == 0
        ? _all
        : _all.Where(line => line.ArticleName.Contains(search, StringComparison.OrdinalIgnoreCase)
                             || (line.Family?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false)
                             || line.SiteName.Contains(search, StringComparison.OrdinalIgnoreCase))
            .ToList();
    // If the current page would start at or past the end of the filtered list, for example after a
    // search narrows it to 15 rows while the view is on a later page, the view goes back to page 1
    // so that it does not show an empty page.
    if (CurrentPage > 1 && PageSkipCount >= filtered.Count) CurrentPage = 1;
    Rows = filtered.Skip(PageSkipCount).Take(PageSize).ToList();
    UpdatePagingTotals(filtered.Count, Rows.Count);
    this.RaisePropertyChanged(nameof(HasRows));
  }

  private async Task OpenPanelAsync<TPanel>() where TPanel : class
  {
    // The panel receives the current selection, which may be null, together with every known site.
    var context = new StockPanelContext(SelectedSite, Sites);
    var panel = (TPanel)ApplicationServiceProvider.CreateInstance(typeof(TPanel), context);
    await SlidingContentService.Instance.OpenSlidingContentAsync<TPanel>(panel);
    // Reloads after the panel call so that any movement recorded in the panel shows up in the
    // stock and movement lists.
    await LoadAsync();
  }

  private async Task PrintAsync()
  {
    var site = SelectedSite;
    // The printable inventory needs a specific site. In the all-sites view this shows a message
    // and stops.
    if (site is null)
    {
      DisplayError(LanguageLocalizer.Instance["StockPrintNeedsSite"]);
      return;
    }

    try
    {
      await _documents.OpenAsync(site.Carrier, site.Name);
    }
    catch (Exception ex)
    {
      AppLog.Error(ex, "Inventaire imprimable du stock");
      DisplayError(LanguageLocalizer.Instance[ex.Message]);
    }
  }
}
