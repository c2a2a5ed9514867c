using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Purchases;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Purchases.ViewModels;

/// <summary>
/// The price requests screen. The search box and the status toggle narrow
/// the rows, and the pager slices whatever they leave through
/// <see cref="PagedListViewModelBase"/>.
/// </summary>
public class PriceRequestsViewModel : PagedListViewModelBase, IRoutableViewModel
{
    private readonly IPriceRequestService _requests;

    /// <summary>The entities whose changes concern this screen.</summary>
    protected override IReadOnlyCollection<string> WatchedEntities => new[] { "PriceRequest" };

    /// <summary>Creates the screen, loading the working set.</summary>
    /// <param name="requests">The price-request seam.</param>
    /// <param name="screen">The router the screen lives in, when one hosts it.</param>
    public PriceRequestsViewModel(IPriceRequestService requests, IScreen? screen = null)
    {
        _requests = requests;
        HostScreen = screen;

        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        AddCommand = ReactiveCommand.CreateFromTask(() => OpenAsync(null));
        // A null row passes a null request, which opens the editor for a new one.
        OpenCommand = ReactiveCommand.CreateFromTask<PriceRequestRow>(row => OpenAsync(row?.Dto));
        DeleteCommand = ReactiveCommand.CreateFromTask<PriceRequestRow>(DeleteAsync);

        // WhenAnyValue emits the current values on subscribe. Skip(1) drops that first emission so
        // construction does not slice an empty working set before the load. Throttle folds a burst
        // of keystrokes into one slice, 200 ms after the last change.
        this.WhenAnyValue(x => x.Search, x => x.OpenOnly)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(200))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                // A new filter always starts from the first page. Keeping the old page could land
                // past the end of the narrower result.
                CurrentPage = 1;
                Slice();
            });

        CurrentPage = 1;
        BeginLoading();
    }

    /// <summary>The route segment the split-view pane navigates by.</summary>
    public string UrlPathSegment => "price-requests";

    /// <inheritdoc />
    public IScreen? HostScreen { get; }

    /// <summary>Every request loaded from the service.</summary>
    private List<PriceRequestDto> _all = [];

    // ===== PROPERTIES =====
    [Reactive] public ObservableCollection<PriceRequestRow> Rows { get; set; } = [];
    [Reactive] public string Search { get; set; } = string.Empty;
    [Reactive] public bool OpenOnly { get; set; } = true;
    [Reactive] public string ErrorMessage { get; set; } = string.Empty;
    [Reactive] public string SummaryText { get; set; } = string.Empty;
    public bool HasError => !string.IsNullOrEmpty(ErrorMessage);
    /// <summary>Whether the page has any row to show.</summary>
    public bool HasRows => Rows.Count > 0;

    // ===== COMMANDS =====
    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<Unit, Unit> AddCommand { get; }
    public ReactiveCommand<PriceRequestRow, Unit> OpenCommand { get; }
    public ReactiveCommand<PriceRequestRow, Unit> DeleteCommand { get; }

    /// <inheritdoc />
    protected override Task OnLoadAsync() => LoadAsync();

    /// <summary>Re-slices the loaded rows for the current page.</summary>
    protected override Task LoadPageAsync()
    {
        Slice();
        return Task.CompletedTask;
    }

    /// <summary>Loads every request into the working set and slices the first page.</summary>
    private async Task LoadAsync()
    {
        ClearLoadError();
        try
        {
            ErrorMessage = string.Empty;
            _all = await _requests.GetAllAsync();
            Slice();
            // This counts open requests in the whole working set, so the summary ignores the
            // search text and the open toggle.
            SummaryText = Plural.Sentence(_all.Count(r => r.Status == PriceRequestStatus.Draft),
                "PriceRequestsOpenOne", "PriceRequestsOpenMany");
        }
        catch (Exception ex)
        {
            // The exception message is used as a localization key.
            ErrorMessage = LanguageLocalizer.Instance[ex.Message];
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }
        // HasError is computed, not reactive, so it has to be raised by hand after ErrorMessage
        // changes, on success or failure.
        this.RaisePropertyChanged(nameof(HasError));
    }

    /// <summary>
    /// Applies the open toggle and search, clamps the page to what they
    /// left, draws that page's rows and posts the totals to the pager.
    /// </summary>
    private void Slice()
    {
        // A null or whitespace-only search counts as no search, leaving only the toggle to filter.
        var term = Search?.Trim() ?? string.Empty;
        var filtered = _all
            .Where(r => !OpenOnly || r.Status == PriceRequestStatus.Draft)
            .Where(r => term.Length == 0
                        || r.Subject.Contains(term, StringComparison.CurrentCultureIgnoreCase)
                        || r.Number.Contains(term, StringComparison.CurrentCultureIgnoreCase)
                        || r.Offers.Any(o => o.SupplierName.Contains(term, StringComparison.CurrentCultureIgnoreCase)))
            .ToList();

        // WHY: a search or the open toggle can leave the working page past
        // the end of what they kept; back to the first rather than a blank.
        if (CurrentPage > 1 && PageSkipCount >= filtered.Count)
            CurrentPage = 1;

        var page = filtered.Skip(PageSkipCount).Take(PageSize).ToList();
        Rows = new(page.Select(r => new PriceRequestRow(r)));
        UpdatePagingTotals(filtered.Count, page.Count);
        // Rows is replaced rather than mutated, so HasRows, which reads its count, gets no change
        // notice of its own.
        this.RaisePropertyChanged(nameof(HasRows));
    }

    /// <summary>
    /// Opens the price-request editor's sliding pane for a new request or,
    /// when a row is given, for that request to edit.
    /// </summary>
    /// <param name="request">The request to edit, or <see langword="null"/> for a new one.</param>
    private async Task OpenAsync(PriceRequestDto? request)
    {
        var viewModel = (AddEditPriceRequestViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(AddEditPriceRequestViewModel), new PriceRequestEditorContext(request));
        await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditPriceRequestViewModel>(viewModel, isHorizontallyStretched: true);
        // This reloads once the pane's task completes, so a saved request shows in the list and
        // the open count.
        await LoadAsync();
    }

    /// <summary>Confirms, then removes a row's request.</summary>
    /// <param name="row">The row whose request to confirm and remove.</param>
    private async Task DeleteAsync(PriceRequestRow? row)
    {
        if (row is null) return;
        // Without a classic desktop lifetime there is no main window to own the dialog, so nothing
        // is deleted.
        if (Avalonia.Application.Current?.ApplicationLifetime
            is not IClassicDesktopStyleApplicationLifetime desktop) return;

        var confirmation = new ConfirmationViewModel(
            async () =>
            {
                try
                {
                    await _requests.DeleteAsync(row.Id);
                    // This reloads only after a successful delete. A failed delete leaves the rows
                    // as they were and shows the error.
                    await LoadAsync();
                }
                catch (Exception ex)
                {
                    ErrorMessage = LanguageLocalizer.Instance[ex.Message];
                    this.RaisePropertyChanged(nameof(HasError));
                }
            },
            string.Format(
                LanguageLocalizer.Instance["PriceRequestDeleteConfirmFormat"], row.Number),
            ConfirmationNature.Destructive,
            null,
            () => Task.CompletedTask);

        var confirmationWindow = new ConfirmationWindow { DataContext = confirmation };
        await confirmationWindow.ShowDialog(desktop.MainWindow!);
    }
}
