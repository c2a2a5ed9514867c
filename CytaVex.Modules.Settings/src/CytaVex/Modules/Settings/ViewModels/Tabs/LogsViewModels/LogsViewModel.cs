using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Repositories.Authentication.Dto;
using CytaVex.Users;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.LogsViewModels;

public class LogsViewModel : PagedListViewModelBase
{
    private readonly IUserAppService _userAppService;
    private bool _reloading;
    private string? _scopeEntityName;
    private string? _scopeEntityId;

    /// <summary>
    /// Constructs the <see cref="LogsViewModel"/>.
    /// </summary>
    /// <param name="userAppService">Service resolved via DI and used to fetch the persisted audit logs.</param>
    public LogsViewModel(IUserAppService userAppService)
    {
        _userAppService = userAppService;

        Items = [];

        // Change here if frontend changes
        TypeOptions = [
                LanguageLocalizer.Instance["LogTypeAll"], LanguageLocalizer.Instance["LogFilterCreated"], LanguageLocalizer.Instance["LogFilterUpdated"],
                LanguageLocalizer.Instance["LogFilterDeleted"], LanguageLocalizer.Instance["LogFilterRead"], LanguageLocalizer.Instance["LogTypeActions"]
        ];
        SelectedTypeIndex = 0;
        ResetFiltersCommand = ReactiveCommand.CreateFromTask(ResetFiltersAsync);
        BeginLoading();
    }

    /// <summary>
    /// Loads the first page and wires the filter controls so they reload from page one on change.
    /// </summary>
    protected override async Task OnLoadAsync()
    {
        // Skip(1) drops the value WhenAnyValue emits on subscribe, so only the explicit load below
        // runs at start.
        this.WhenAnyValue(x => x.SearchText)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(350)) // Throttle to prevent the api from sending more than one request
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(async _ => await ReloadFromFirstPageAsync());

        // Date and type changes are discrete picks, so they reload at once without throttling.
        this.WhenAnyValue(
                x => x.FromDate,
                x => x.ToDate,
                x => x.SelectedTypeIndex)
            .Skip(1)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(async _ => await ReloadFromFirstPageAsync());

        await LoadPageAsync();
    }

    [Reactive] public ObservableCollection<AuditLogRowViewModel> Items { get; set; }

    /// <summary>True when the page holds an entry; the journal shows it, else the empty message.</summary>
    public bool HasAnyResult => Items?.Count > 0;

    [Reactive] public string? SearchText { get; set; }

    [Reactive] public DateTime? FromDate { get; set; }

    [Reactive] public DateTime? ToDate { get; set; }

    /// <summary>
    /// Localized type labels shown in the filter combo, index aligned with <see cref="SelectedTypeIndex"/>.
    /// </summary>
    public List<string> TypeOptions { get; }

    [Reactive] public int SelectedTypeIndex { get; set; }

    [Reactive] public bool IsFilterActive { get; set; }

    public ReactiveCommand<Unit, Unit> ResetFiltersCommand { get; }

    /// <summary>
    /// Narrows the journal to the history of one record, before the first page is loaded.
    /// </summary>
    public void ScopeToRecord(string entityName, string entityId)
    {
        _scopeEntityName = entityName;
        _scopeEntityId = entityId;

        // The first page starts loading as soon as the view model is built, so it is read again,
        // scoped, once that load is done.
        if (IsLoaded)
        {
            _ = ReloadFromFirstPageAsync();
            return;
        }

        void ReloadWhenLoaded(object sender, bool isLoaded)
        {
            if (!isLoaded) return;
            LoadedEvent -= ReloadWhenLoaded;
            _ = ReloadFromFirstPageAsync();
        }

        LoadedEvent += ReloadWhenLoaded;
    }

    /// <summary>
    /// Resets to the first page before reloading so a filter change does not start mid-pagination.
    /// </summary>
    private async Task ReloadFromFirstPageAsync()
    {
        // While a reset is clearing the filters, each change would otherwise start its own reload.
        if (_reloading) return;
        CurrentPage = 1;
        await LoadPageAsync();
    }

    /// <summary>
    /// Clears every filter control without reloading on each intermediate reset, then reloads once.
    /// </summary>
    private async Task ResetFiltersAsync()
    {
        // The flag blocks every reload triggered by the property changes below; a single load runs
        // after it is cleared.
        _reloading = true;
        SearchText = null;
        FromDate = null;
        ToDate = null;
        SelectedTypeIndex = 0;
        CurrentPage = 1;
        _reloading = false;

        await LoadPageAsync();
    }

    /// <summary>
    /// Loads the visible page in one round-trip using the server-side search and paging.
    /// </summary>
    protected override async Task LoadPageAsync()
    {
        // This also covers loads started by the paging base class during a reset.
        if (_reloading) return;

        try
        {
            PagedLogsResultRequestDto input = new()
            {
                Keyword = SearchText,
                From = FromDate,
                To = ToDate,
                Type = SelectedTypeIndex switch
                {
                    1 => "created",
                    2 => "updated",
                    3 => "deleted",
                    4 => "read",
                    5 => "action",
                    _ => null,
                },
                EntityName = _scopeEntityName,
                EntityId = _scopeEntityId,
                MaxResultCount = PageSize,
                SkipCount = PageSkipCount,
            };
            var result = await _userAppService.GetAllLogsAsync(input);

            // The await may resume off the UI thread, and bound properties must be set on it.
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                Items = new ObservableCollection<AuditLogRowViewModel>(result.Items.Select(dto => new AuditLogRowViewModel(dto)));
                this.RaisePropertyChanged(nameof(HasAnyResult));
                UpdatePagingTotals(result.TotalCount, result.Items.Count); // Update total count

                // True when any filter differs from the values that ResetFiltersAsync restores.
                IsFilterActive = !string.IsNullOrEmpty(SearchText) || FromDate.HasValue || ToDate.HasValue || SelectedTypeIndex != 0;
            });
        }
        catch (Exception ex)
        {
            // A failed load is only logged; Items keeps showing the previous page.
            AppLog.Error(ex, "Failed to load the audit logs page {CurrentPage}", CurrentPage);
        }
    }
}
