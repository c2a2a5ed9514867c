using System.Reactive;
using System.Reactive.Linq;
using Avalonia.Threading;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Realtime;
using CytaVex.Lists;
using CytaVex.Realtime;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.MVVM.ViewModels;

/// <summary>
/// Base of the list screens that show one page of rows at a time. A subclass loads the page
/// <see cref="CurrentPage"/> in <see cref="LoadPageAsync"/>, reading <see cref="PageSkipCount"/>,
/// <see cref="PageSize"/> and <see cref="CurrentSort"/>, and reports the totals with
/// <see cref="UpdatePagingTotals"/>. The pager moves between pages; a change of sort goes back to
/// page 1; a change that another workstation makes to one of the <see cref="WatchedEntities"/>
/// reloads the page.
/// </summary>
public abstract class PagedListViewModelBase : LazyLoadedViewModelBase, IRealtimeSubscriber
{
    private IDisposable _realtimeSubscription;
    private IDisposable _sortSubscription;

    protected PagedListViewModelBase()
    {
        var canGoBack = this.WhenAnyValue(x => x.CurrentPage, page => page > 1);
        var canGoOn = this.WhenAnyValue(x => x.CurrentPage, x => x.TotalPages, (page, pages) => page < pages);
        PreviousPageCommand = ReactiveCommand.CreateFromTask(() => GoToPageAsync(CurrentPage - 1), canGoBack);
        NextPageCommand = ReactiveCommand.CreateFromTask(() => GoToPageAsync(CurrentPage + 1), canGoOn);

        this.WhenAnyValue(x => x.CurrentPage, x => x.TotalPages)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(PaginationText)));

        this.WhenAnyValue(x => x.Columns).Subscribe(columns =>
        {
            _sortSubscription?.Dispose();
            _sortSubscription = columns is null
                ? null
                : Observable.FromEventPattern(h => columns.SortChanged += h, h => columns.SortChanged -= h)
                    .Subscribe(sortChange =>
                    {
                        this.RaisePropertyChanged(nameof(CurrentSort));
                        _ = GoToPageAsync(1);
                    });
        });
    }

    /// <summary>
    /// One-based number of the page shown.
    /// </summary>
    [Reactive] public int CurrentPage { get; set; } = 1;

    [Reactive] public int TotalCount { get; private set; }

    [Reactive] public int TotalPages { get; protected set; } = 1;

    /// <summary>
    /// The pager's count, e.g. "Showing 10 of 42 results".
    /// </summary>
    [Reactive] public string TotalItems { get; set; }

    /// <summary>
    /// The pager's position, e.g. "2 / 7".
    /// </summary>
    public string PaginationText => $"{CurrentPage} / {TotalPages}";

    /// <summary>
    /// Rows before the current page.
    /// </summary>
    public int PageSkipCount => (Math.Max(1, CurrentPage) - 1) * PageSize;

    /// <summary>
    /// The columns the list offers, which the user shows, hides and sorts by.
    /// </summary>
    [Reactive] public ListColumnSet Columns { get; set; }

    /// <summary>
    /// The sort chosen in the column headers, else the list's default sort.
    /// </summary>
    public ListSort CurrentSort => Columns?.EffectiveSort;

    /// <summary>
    /// Number of filters set; lists with filters override it.
    /// </summary>
    public virtual int ActiveFilterCount => 0;

    public ReactiveCommand<Unit, Unit> PreviousPageCommand { get; }
    public ReactiveCommand<Unit, Unit> NextPageCommand { get; }

    /// <summary>
    /// Entity names whose changes, published by other workstations, reload the page.
    /// </summary>
    protected virtual IReadOnlyCollection<string> WatchedEntities => Array.Empty<string>();

    IReadOnlyCollection<string> IRealtimeSubscriber.WatchedEntityNames => WatchedEntities;

    void IRealtimeSubscriber.OnEntityChanged(IReadOnlyList<EntityChange> changes) =>
        Dispatcher.UIThread.Post(() => _ = WhileLoadingAsync(LoadPageAsync));

    /// <summary>
    /// A list shows its first page; lists that prepare more override it and call
    /// <see cref="LoadPageAsync"/> themselves.
    /// </summary>
    protected override Task OnLoadAsync()
    {
        if (_realtimeSubscription is null && WatchedEntities.Count > 0)
            _realtimeSubscription = RealtimeBusAccess.Current?.Subscribe(this);
        return LoadPageAsync();
    }

    protected virtual Task LoadPageAsync() => Task.CompletedTask;

    /// <summary>
    /// Shows page <paramref name="page"/>, kept between 1 and the last page.
    /// </summary>
    protected Task GoToPageAsync(int page)
    {
        CurrentPage = Math.Clamp(page, 1, Math.Max(1, TotalPages));
        return WhileLoadingAsync(LoadPageAsync);
    }

    /// <summary>
    /// Records the size of the whole list and of the page just loaded.
    /// </summary>
    protected void UpdatePagingTotals(int totalCount, int pageCount)
    {
        TotalCount = totalCount;
        TotalPages = Math.Max(1, (int)Math.Ceiling(totalCount / (double)Math.Max(1, PageSize)));
        TotalItems = LanguageLocalizer.Instance.ShowingResultOfResults(pageCount, totalCount);
        this.RaisePropertyChanged(nameof(PageSkipCount));
        this.RaisePropertyChanged(nameof(PaginationText));
    }
}
