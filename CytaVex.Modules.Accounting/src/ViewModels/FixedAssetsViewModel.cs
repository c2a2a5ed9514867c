/*
 * Keeps the whole fixed-asset list from IDepreciationService in memory and shows one filtered page
 * of it at a time as FixedAssetRow items. LoadAsync refreshes that list, then calls Slice to
 * rebuild the visible page, and computes a summary of the count and this year's charge for assets
 * not disposed of. Search edits, page changes, closing the editor and confirmed deletions all end
 * in Slice or LoadAsync. Load and delete errors become localized text in ErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia.Controls.ApplicationLifetimes;
using CytaVex.Accounting;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Accounting.ViewModels;

/// <summary>
/// Liste des immobilisations, filtrée et paginée localement. La suppression
/// passe par <see cref="IDepreciationService"/>.
/// </summary>
public class FixedAssetsViewModel : PagedListViewModelBase, IRoutableViewModel
{
    private readonly IDepreciationService _assets;

    /// <summary>
    /// Result of the last successful load; Slice filters and pages this list without calling the
    /// service again. It starts empty, so a slice before the first load yields no rows.
    /// </summary>
    private List<FixedAssetDto> _all = new();

    protected override IReadOnlyCollection<string> WatchedEntities => new[] { "FixedAsset" };

    public FixedAssetsViewModel(IDepreciationService assets, IScreen? screen = null)
    {
        _assets = assets;
        HostScreen = screen!;

        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        AddCommand = ReactiveCommand.CreateFromTask(() => OpenAsync(null));
        OpenCommand = ReactiveCommand.CreateFromTask<FixedAssetRow>(row => OpenAsync(row?.Dto));
        DeleteCommand = ReactiveCommand.CreateFromTask<FixedAssetRow>(DeleteAsync);

        // Skip(1) ignores the value emitted on subscription. Throttle waits for 200 ms without
        // typing before re-slicing. ObserveOn moves the work back to the UI thread because Rows is
        // bound to the view.
        this.WhenAnyValue(x => x.Search)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(200))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                CurrentPage = 1;
                Slice();
            });

        CurrentPage = 1;
        BeginLoading();
    }

    public IScreen HostScreen { get; }

    /// <summary>
    /// Each read returns a new random segment made of the first five characters of a GUID.
    /// </summary>
    public string UrlPathSegment => Guid.NewGuid().ToString().Substring(0, 5);

    /// <summary>Lignes de la page courante.</summary>
    [Reactive] public ObservableCollection<FixedAssetRow> Rows { get; set; } = new();

    [Reactive] public string Search { get; set; } = string.Empty;

    [Reactive] public string ErrorMessage { get; set; } = string.Empty;

    /// <summary>
    /// HasRows and HasError are computed rather than reactive, so the code that changes Rows or
    /// ErrorMessage raises their change notifications by hand.
    /// </summary>
    public bool HasRows => Rows.Count > 0;

    public bool HasError => !string.IsNullOrWhiteSpace(ErrorMessage);

    [Reactive] public string SummaryText { get; set; } = string.Empty;

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<Unit, Unit> AddCommand { get; }
    public ReactiveCommand<FixedAssetRow, Unit> OpenCommand { get; }
    public ReactiveCommand<FixedAssetRow, Unit> DeleteCommand { get; }

    protected override Task OnLoadAsync() => LoadAsync();

    /// <summary>
    /// Paging is local: a page change only re-slices the cached list.
    /// </summary>
    protected override Task LoadPageAsync()
    {
        Slice();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Charge le référentiel et résume les immobilisations non cédées : leur nombre et
    /// la dotation de l'exercice en cours.
    /// </summary>
    private async Task LoadAsync()
    {
        // Clears the previous error before the retry, so a stale message is not shown while
        // loading.
        ClearLoadError();
        ErrorMessage = string.Empty;
        this.RaisePropertyChanged(nameof(HasError));

        try
        {
            _all = await _assets.GetAllAsync();
            Slice();

            // Disposed assets are left out of the count and the charge, but they still appear in
            // Rows, because Slice pages over all of _all.
            var active = _all.Where(a => !a.IsDisposed).ToList();
            // The current year's depreciation charge of each asset, from its schedule.
            var expected = active.Sum(a => Depreciation.DotationFor(
                a.Cost,
                a.DurationYears,
                a.AcquisitionDate,
                DateTime.Today.Year));

            SummaryText = string.Format(LanguageLocalizer.Instance["FixedAssetsSummaryFormat"],
                active.Count, Money.Format(expected));
        }
        catch (Exception ex)
        {
            // The exception message is used as the localization key.
            ErrorMessage = LanguageLocalizer.Instance[ex.Message];
            this.RaisePropertyChanged(nameof(HasError));
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }
    }

    /// <summary>La page courante, filtrée sur le libellé.</summary>
    private void Slice()
    {
        // A blank or whitespace-only search shows the whole list unfiltered.
        var term = Search?.Trim() ?? string.Empty;
        var filtered = term.Length == 0
            ? _all
            : _all.Where(a => a.Label.Contains(term, StringComparison.CurrentCultureIgnoreCase)).ToList();

        // If filtering leaves fewer items than the current page skips, it returns to page 1. For
        // example, with 40 skipped and only 15 matches, the page would otherwise be empty.
        if (CurrentPage > 1 && PageSkipCount >= filtered.Count)
            CurrentPage = 1;

        var page = filtered.Skip(PageSkipCount).Take(PageSize).ToList();
        // Assigning a new collection, rather than mutating the old one, fires the [Reactive]
        // notification.
        Rows = new ObservableCollection<FixedAssetRow>(page.Select(a => new FixedAssetRow(a)));
        UpdatePagingTotals(filtered.Count, page.Count);
        this.RaisePropertyChanged(nameof(HasRows));
    }

    private async Task OpenAsync(FixedAssetDto? asset)
    {
        // A null asset opens the editor for a new one, as AddCommand does. The context is passed
        // as the editor's constructor argument.
        var context = new FixedAssetEditorContext(asset);
        var editor = (AddEditFixedAssetViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(AddEditFixedAssetViewModel), new object[] { context });
        await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditFixedAssetViewModel>(editor, false, false, true, true);
        // Reloads once the panel closes, whether or not anything was saved.
        await LoadAsync();
    }

    private async Task DeleteAsync(FixedAssetRow? row)
    {
        // Without a row or a classic desktop lifetime it does nothing, since the dialog needs the
        // main window as its owner.
        if (row is null || Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime)
            return;

        var confirmation = new ConfirmationViewModel(
            deleteTask: async () =>
            {
                try
                {
                    // Runs only when the user confirms. If the delete throws, the reload is
                    // skipped and the list stays as it was.
                    await _assets.DeleteAsync(row.Id);
                    await LoadAsync();
                }
                catch (Exception ex)
                {
                    ErrorMessage = LanguageLocalizer.Instance[ex.Message];
                    this.RaisePropertyChanged(nameof(HasError));
                }
            },
            message: string.Format(LanguageLocalizer.Instance["AssetDeleteConfirmFormat"], row.Label),
            actionType: ConfirmationNature.Error,
            onCancel: () => Task.CompletedTask);

        var window = new ConfirmationWindow { DataContext = confirmation };
        // Waits for the modal dialog to close; cancelling changes nothing.
        await window.ShowDialog(lifetime.MainWindow!);
    }
}
