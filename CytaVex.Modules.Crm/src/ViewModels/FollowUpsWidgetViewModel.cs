/*
 * Feeds a dashboard widget of due follow-ups. On lazy load or refresh it fetches them from the
 * interaction service, wraps each one in a FollowUpRow and recomputes the overdue and due-today
 * counts and flags. It also opens the party detail for a row passed to OpenPartyCommand.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Clients;
using CytaVex.Crm;
using CytaVex.Crm.Dtos;
using CytaVex.Modularity;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Crm.ViewModels;

public class FollowUpsWidgetViewModel : LazyLoadedViewModelBase
{
    private readonly IPartyInteractionAppService _interactionAppService;
    private readonly IEntityUi _entityUi;

    public IScreen HostScreen { get; }

    /// <summary>
    /// The collection is replaced on each load rather than edited, so the view rebinds through the
    /// Reactive setter.
    /// </summary>
    [Reactive] public ObservableCollection<FollowUpRow> FollowUps { get; set; }
    [Reactive] public bool HasFollowUps { get; set; }
    [Reactive] public int OverdueCount { get; set; }
    [Reactive] public int DueTodayCount { get; set; }
    [Reactive] public bool HasOverdue { get; set; }
    [Reactive] public bool HasDueToday { get; set; }

    public ReactiveCommand<FollowUpRow, Unit> OpenPartyCommand { get; }
    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }

    public FollowUpsWidgetViewModel(
        IPartyInteractionAppService interactionAppService,
        IEntityUi entityUi, IScreen screen)
    {
        FollowUps = new ObservableCollection<FollowUpRow>();

        _interactionAppService = interactionAppService;
        _entityUi = entityUi;
        HostScreen = screen;

        OpenPartyCommand = ReactiveCommand.CreateFromTask<FollowUpRow>(OpenPartyAsync);
        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);

        BeginLoading();
    }

    protected override async Task OnLoadAsync() => await LoadAsync();

    private async Task LoadAsync()
    {
        var due = await _interactionAppService.GetDueFollowUpsAsync();

        FollowUps = new ObservableCollection<FollowUpRow>(due.Select(d => new FollowUpRow(d)));
        HasFollowUps = FollowUps.Count > 0;
        OverdueCount = due.Count(f => f.IsOverdue);
        // Every item that is not overdue counts as due today; for example, 5 items with 2 overdue
        // give 3 due today.
        DueTodayCount = due.Count - OverdueCount;
        HasOverdue = OverdueCount > 0;
        HasDueToday = DueTodayCount > 0;
    }

    private async Task OpenPartyAsync(FollowUpRow? row)
    {
        // A null row from the view is ignored.
        if (row is null) return;
        // The party type picks the detail entity key, and CanOpen gates it before anything opens.
        var entityType = row.Dto.PartyType == PartyType.Supplier ? "supplier" : "client";
        if (!_entityUi.CanOpen(entityType)) return;

        try
        {
            await _entityUi.OpenDetailAsync(new EntityRef(entityType, row.Dto.PartyId));
        }
        catch (System.Exception ex)
        {
            DisplayError(ex.Message, MessageSeverity.Error);
        }
    }
}
