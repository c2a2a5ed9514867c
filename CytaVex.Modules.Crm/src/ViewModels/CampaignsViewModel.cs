/*
 * Lists email campaigns. It loads every campaign from the campaign service, then filters by status
 * and failures, sorts and pages them in memory into CampaignRow objects for the view. Commands
 * open slide-in editors or an overview, queue sends as background jobs, retry, duplicate, or
 * delete after a confirmation dialog, and most of them reload the list afterwards. Errors reach
 * the view through ErrorMessage and HasError. A subscription reloads the list whenever the
 * background work service's IsBusy turns false, so sends that finish in the background refresh
 * what is shown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia.Controls.ApplicationLifetimes;
using CytaVex.Apps.Module.Crm.Models;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Crm;
using CytaVex.Domain;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Crm.ViewModels;

public partial class CampaignsViewModel : PagedListViewModelBase, IRoutableViewModel
{
  // Background jobs for campaigns are keyed "campaign:<id>".
  public const string SendJobPrefix = "campaign:";

  private readonly ICampaignAppService _campaigns;

  // The full set, filtered/sorted/paged client-side.
  private List<EmailCampaignDto> _all = new();

  public CampaignsViewModel(ICampaignAppService campaigns, IScreen? screen = null)
  {
    _campaigns = campaigns;
    HostScreen = screen;

    // StatusFilters[0] is the "All" option, whose Value is null, so selecting it applies no status
    // filter.
    StatusFilters = BuildStatusFilters();
    SelectedStatusFilter = StatusFilters[0];

    RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
    NewCommand = ReactiveCommand.CreateFromTask(NewAsync);
    OpenCommand = ReactiveCommand.CreateFromTask<CampaignRow>(OpenAsync);
    EditCommand = ReactiveCommand.CreateFromTask<CampaignRow>(EditAsync);
    // Wrapping SendAsync in RunAsync turns a refused job start into ErrorMessage instead of a
    // faulted command, and reloads the list once the job is queued.
    SendCommand = ReactiveCommand.CreateFromTask<CampaignRow>(row => RunAsync(() => SendAsync(row.Dto)));
    // Cancels the running background job; its token is the one passed into _campaigns.SendAsync.
    StopSendingCommand = ReactiveCommand.Create(() => Work.Cancel());
    RetryCommand = ReactiveCommand.CreateFromTask<CampaignRow>(row =>
      RunAsync(() => _campaigns.RetryFailedAsync(row.Id)));
    DuplicateCommand = ReactiveCommand.CreateFromTask<CampaignRow>(row =>
      RunAsync(() => _campaigns.DuplicateAsync(row.Id)));
    DeleteCommand = ReactiveCommand.CreateFromTask<CampaignRow>(DeleteAsync);
    SortCommand = ReactiveCommand.Create<string>(name =>
    {
      // The parameter must be exactly a CampaignSort member name, or Enum.Parse throws; the page
      // returns to 1 because the row order changes.
      Sort = Enum.Parse<CampaignSort>(name);
      IsSortOpen = false;
      CurrentPage = 1;
      Slice();
    });
    ApplyFiltersCommand = ReactiveCommand.Create(() =>
    {
      CurrentPage = 1;
      Slice();
    });
    // Only the properties are reset here; the re-slice comes from the filter subscription below.
    ResetFiltersCommand = ReactiveCommand.Create(() =>
    {
      SelectedStatusFilter = StatusFilters[0];
      WithFailuresOnly = false;
    });
    ClearStatusFilterCommand = ReactiveCommand.Create(() => { SelectedStatusFilter = StatusFilters[0]; });
    ClearFailuresFilterCommand = ReactiveCommand.Create(() => { WithFailuresOnly = false; });

    // Skip(1) drops the value WhenAnyValue emits on subscribing, so only real changes to either
    // filter refresh the badges, return to page 1 and re-slice.
    this.WhenAnyValue(x => x.SelectedStatusFilter, x => x.WithFailuresOnly)
      .Skip(1)
      .ObserveOn(RxApp.MainThreadScheduler)
      .Subscribe(_ => { RaiseFilterState(); CurrentPage = 1; Slice(); });

    // Refresh as soon as no background work is running any more.
    Work.WhenAnyValue(w => w.IsBusy).Skip(1)
        .Where(busy => !busy)
        .ObserveOn(RxApp.MainThreadScheduler)
        .Subscribe(_ => LoadAsync());

    CurrentPage = 1;
    BeginLoading();
  }

  public BackgroundWorkService Work => BackgroundWorkService.Instance;
  public IScreen HostScreen { get; }
  /// <summary>
  /// A new five-character segment is produced on every read, so it is never stable between calls.
  /// </summary>
  public string UrlPathSegment => Guid.NewGuid().ToString()[..5];

  protected override Task OnLoadAsync() => LoadAsync();

  protected override Task LoadPageAsync()
  {
    Slice();
    return Task.CompletedTask;
  }

  #region Observable properties

  [Reactive] public ObservableCollection<CampaignRow> Campaigns { get; set; } = new();
  [Reactive] public string ErrorMessage { get; set; } = string.Empty;
  [Reactive] public bool IsSortOpen { get; set; }
  [Reactive] public CampaignSort Sort { get; set; }
  public List<CampaignStatusOption> StatusFilters { get; }
  [Reactive] public CampaignStatusOption SelectedStatusFilter { get; set; } = null!;
  [Reactive] public bool WithFailuresOnly { get; set; }

  public bool HasActiveFilters => ActiveFilterCount > 0;
  public bool HasFailuresFilter => WithFailuresOnly;
  public string StatusFilterLabel => SelectedStatusFilter?.Label ?? string.Empty;
  public string FailuresFilterLabel => LanguageLocalizer.Instance["CampaignWithFailures"];
  public bool HasCampaigns => Campaigns.Count > 0;
  public bool HasError => !string.IsNullOrWhiteSpace(ErrorMessage);

  public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
  public ReactiveCommand<Unit, Unit> NewCommand { get; }
  public ReactiveCommand<CampaignRow, Unit> OpenCommand { get; }
  public ReactiveCommand<CampaignRow, Unit> EditCommand { get; }
  public ReactiveCommand<CampaignRow, Unit> SendCommand { get; }
  public ReactiveCommand<Unit, Unit> StopSendingCommand { get; }
  public ReactiveCommand<CampaignRow, Unit> RetryCommand { get; }
  public ReactiveCommand<CampaignRow, Unit> DuplicateCommand { get; }
  public ReactiveCommand<CampaignRow, Unit> DeleteCommand { get; }
  public ReactiveCommand<string, Unit> SortCommand { get; }
  public ReactiveCommand<Unit, Unit> ApplyFiltersCommand { get; }
  public ReactiveCommand<Unit, Unit> ResetFiltersCommand { get; }
  public ReactiveCommand<Unit, Unit> ClearStatusFilterCommand { get; }
  public ReactiveCommand<Unit, Unit> ClearFailuresFilterCommand { get; }

  private static List<CampaignStatusOption> BuildStatusFilters()
  {
    var loc = LanguageLocalizer.Instance;
    // The "All" entry comes first, followed by one option per EmailCampaignStatus value, labelled
    // through the key "EmailCampaignStatus_" plus the status name.
    return new List<CampaignStatusOption> { new(null, loc["All"]) }
      .Concat(Enum.GetValues<EmailCampaignStatus>()
        .Select(status => new CampaignStatusOption(status, loc["EmailCampaignStatus_" + status])))
      .ToList();
  }

  #endregion

  #region Data

  /// <summary>
  /// On failure the previous _all is kept, the error is logged and then shown both as ErrorMessage
  /// and as the load error, with the exception message used as the localization key.
  /// </summary>
  private async Task LoadAsync()
  {
    ClearLoadError();
    try
    {
      _all = await _campaigns.GetAllAsync();
      Slice();
    }
    catch (Exception ex)
    {
      AppLog.Error(ex, "Loading the campaigns failed");
      Fail(ex);
      DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
    }
  }

  /// <summary>
  /// The status check runs first, and then failures-only demands FailedCount &gt; 0. For example,
  /// with status Sent and failures-only on, a Sent campaign with FailedCount 0 is dropped.
  /// </summary>
  private List<EmailCampaignDto> Filtered() => _all.Where(campaign =>
  {
    if (SelectedStatusFilter?.Value is { } status && campaign.Status != status)
      return false;
    if (WithFailuresOnly)
      return campaign.FailedCount > 0;
    return true;
  }).ToList();

  /// <summary>
  /// Campaigns without SentAt sort last in both date orders: as DateTime.MaxValue when ascending
  /// and as DateTime.MinValue in the default descending branch. Any Sort value not listed falls to
  /// that default.
  /// </summary>
  private List<EmailCampaignDto> Sorted(List<EmailCampaignDto> campaigns) => Sort switch
  {
    CampaignSort.SentAscending => campaigns.OrderBy(campaign => campaign.SentAt ?? DateTime.MaxValue).ToList(),
    CampaignSort.NameAscending => campaigns.OrderBy(campaign => campaign.Name, StringComparer.CurrentCultureIgnoreCase).ToList(),
    CampaignSort.NameDescending => campaigns.OrderByDescending(campaign => campaign.Name, StringComparer.CurrentCultureIgnoreCase).ToList(),
    CampaignSort.RecipientsDescending => campaigns.OrderByDescending(campaign => campaign.RecipientCount).ToList(),
    _ => campaigns.OrderByDescending(campaign => campaign.SentAt ?? DateTime.MinValue).ToList()
  };

  private void Slice()
  {
    var all = Sorted(Filtered());
    // If the current page's skip count reaches or passes the filtered total, for instance after a
    // filter shrinks the list, paging falls back to page 1 instead of showing an empty page.
    if (CurrentPage > 1 && PageSkipCount >= all.Count)
      CurrentPage = 1;
    var page = all.Skip(PageSkipCount).Take(PageSize).ToList();
    // The collection is replaced rather than mutated, so the [Reactive] setter raises the change
    // the view binds to.
    Campaigns = new ObservableCollection<CampaignRow>(page.Select(c => new CampaignRow(c)));
    UpdatePagingTotals(all.Count, page.Count);
    this.RaisePropertyChanged(nameof(HasCampaigns));
  }

  #endregion

  #region Actions

  private async Task OpenAsync(CampaignRow row)
  {
    // The overview receives the campaign id and RunRecordActionAsync as a callback, so actions
    // started there run through this view model; the list reloads once the panel closes.
    var window = (CampaignOverviewViewModel)ApplicationServiceProvider.CreateInstance(typeof(CampaignOverviewViewModel),
      new object[] { new CampaignOverviewContext(row.Id, RunRecordActionAsync) });
    await SlidingContentService.Instance.OpenSlidingContentAsync<CampaignOverviewViewModel>(window, false, false, true, true);
    await LoadAsync();
  }

  /// <summary>
  /// The id is looked up in the cached _all, and an unknown id returns without acting or reloading.
  /// This is not wrapped in RunAsync, so exceptions propagate to the caller.
  /// </summary>
  private async Task RunRecordActionAsync(CampaignAction action, Guid id)
  {
    var dto = _all.FirstOrDefault(campaign => campaign.Id == id);
    if (dto is null)
      return;
    switch (action)
    {
      case CampaignAction.Send:
        await SendAsync(dto);
        break;
      case CampaignAction.Retry:
        await _campaigns.RetryFailedAsync(id);
        break;
      case CampaignAction.Duplicate:
        await _campaigns.DuplicateAsync(id);
        break;
    }

    await LoadAsync();
  }

  private async Task EditAsync(CampaignRow row)
  {
    var window = (AddEditCampaignViewModel)ApplicationServiceProvider.CreateInstance(typeof(AddEditCampaignViewModel),
      new object[] { new CampaignEditorContext(row.Dto, null, null, false) });
    await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditCampaignViewModel>(window, false, false, true, true);
    await LoadAsync();
  }

  private async Task SendAsync(EmailCampaignDto campaign)
  {
    var loc = LanguageLocalizer.Instance;
    // TryRun returns false when the job cannot start, and the resulting AppException key becomes
    // the shown message through RunAsync. The job key is SendJobPrefix plus the id. Progress
    // reports format the campaign name with Done and Total, and the final message differs for a
    // Paused result and any other result.
    if (!Work.TryRun(loc["CampaignSendStarting"], SendJobPrefix + campaign.Id, async (progress, cancellation) =>
        {
          var reporter = new Progress<CampaignProgressDto>(p => progress.Report(
            string.Format(loc["CampaignSendingProgressFormat"], campaign.Name, p.Done, p.Total)));
          var result = await _campaigns.SendAsync(campaign.Id, reporter, cancellation);
          return result.Status == EmailCampaignStatus.Paused
            ? string.Format(loc["CampaignSendPausedFormat"], result.SentCount)
            : string.Format(loc["CampaignSendDoneFormat"], result.SentCount, result.FailedCount);
        }))
      throw new AppException("BackgroundWorkBusy");

    // The method waits 300 ms after queuing before returning, and only then does RunAsync reload.
    await Task.Delay(300);
  }

  private async Task NewAsync()
  {
    var window = (AddEditCampaignViewModel)ApplicationServiceProvider.CreateInstance(typeof(AddEditCampaignViewModel),
      new object[] { new CampaignEditorContext(null, null, null, true) });
    await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditCampaignViewModel>(window, false, false, true, true);
    await LoadAsync();
  }

  private async Task DeleteAsync(CampaignRow row)
  {
    // Without a classic desktop lifetime there is no owner window for the dialog, so nothing is
    // deleted.
    if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime)
      return;
    // Confirming runs the delete through RunAsync, which adds the error handling and the reload;
    // cancelling does nothing.
    var confirmation = new ConfirmationViewModel(
      () => RunAsync(() => _campaigns.DeleteAsync(row.Id)),
      string.Format(LanguageLocalizer.Instance["CampaignDeleteConfirmFormat"], row.Name),
      ConfirmationNature.Danger,
      null,
      () => Task.CompletedTask,
      null);
    var dialog = new ConfirmationWindow { DataContext = confirmation };
    await dialog.ShowDialog(lifetime.MainWindow!);
  }

  /// <summary>
  /// Errors are cleared before the action runs, and success is followed by a reload. Any exception
  /// from the action becomes ErrorMessage, and LoadAsync catches its own errors.
  /// </summary>
  private async Task RunAsync(Func<Task> action)
  {
    ErrorMessage = string.Empty;
    this.RaisePropertyChanged(nameof(HasError));
    try
    {
      await action();
      await LoadAsync();
    }
    catch (Exception ex)
    {
      Fail(ex);
    }
  }

  private void Fail(Exception exception)
  {
    // The exception message is used as the localization key.
    ErrorMessage = LanguageLocalizer.Instance[exception.Message];
    this.RaisePropertyChanged(nameof(HasError));
  }

  private void RaiseFilterState()
  {
    // ActiveFilterCount and HasStatusFilter are raised by string literal, so those strings must
    // match the property names exactly or bindings will not update.
    foreach (var property in new[]
      {
        "ActiveFilterCount", "HasActiveFilters", "HasStatusFilter",
        nameof(HasFailuresFilter), nameof(StatusFilterLabel)
      })
      this.RaisePropertyChanged(property);
  }

  #endregion
}
