/*
 * Shows one deal as a sliding page. It fetches the deal and its linked properties by the id taken
 * from the context and keeps the DTO in Deal. Display texts, flags and brush keys are computed
 * from Deal on each read, and because they are plain getters, every successful load ends by
 * raising change notifications for them. The edit and move-stage commands each open a further
 * sliding editor. They share one lock, so only one editor is opened at a time, and the deal is
 * reloaded when the editor returns a result.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Crm;
using CytaVex.Modularity;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Crm.ViewModels;

/// <summary>A property linked to a deal.</summary>
public sealed class DealLinkedPropertyRow
{
    public DealLinkedPropertyRow(DealPropertyDto dto)
    {
        Dto = dto;
    }

    public DealPropertyDto Dto { get; }

    public string Label => Dto.PropertyLabel;

    public bool IsLost => Dto.IsLost;
}

/// <summary>
/// View-model for one deal rendered as a sliding page: the summary of the record — title,
/// client, property, stage, value, dates, loss reason, score and linked properties.
/// </summary>
public class DealOverviewViewModel : LazyLoadedViewModelBase, IEntityPage
{
    private readonly IDealAppService _deals;
    private readonly IEntityUi _entityUi;
    private readonly Guid _dealId;
    /// <summary>
    /// Shared by EditAsync and MoveStageAsync; with a single slot, a second editor request made
    /// while one is open is dropped rather than queued.
    /// </summary>
    private readonly SemaphoreSlim _navigationLock = new(1, 1);

    public DealOverviewViewModel(IDealAppService deals, IEntityUi entityUi, DealOverviewContext context)
    {
        _deals = deals;
        _entityUi = entityUi;
        _dealId = context.DealId;

        // Close removes the sliding page registered under this view-model type.
        CloseCommand = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<DealOverviewViewModel>());
        OpenClientCommand = ReactiveCommand.CreateFromTask(OpenClientAsync);
        EditCommand = ReactiveCommand.CreateFromTask(EditAsync);
        MoveStageCommand = ReactiveCommand.CreateFromTask(MoveStageAsync);
        BeginLoading();
    }

    [Reactive] public DealDto? Deal { get; set; }

    [Reactive] public ObservableCollection<DealLinkedPropertyRow> LinkedProperties { get; set; } = new();

    /// <summary>
    /// With no deal loaded the reference carries Guid.Empty rather than null.
    /// </summary>
    public EntityRef EntityRef => new("deal", Deal?.Id ?? Guid.Empty);
    public string EntityDisplayName => Deal?.Title ?? string.Empty;

    /// <summary>
    /// Notified from RaiseRecordState after each load, once LinkedProperties has been replaced with
    /// a new collection.
    /// </summary>
    public bool HasLinkedProperties => LinkedProperties.Count > 0;

    public string Title => Deal?.Title ?? string.Empty;
    public string ClientName => Deal?.ClientName ?? string.Empty;
    public string PropertyName => Deal?.PropertyName ?? string.Empty;
    public bool HasProperty => !string.IsNullOrWhiteSpace(Deal?.PropertyName);

    /// <summary>
    /// The resource key is the stage name with a prefix, so DealStage.Won reads the entry
    /// DealStageWon.
    /// </summary>
    public string StageLabel => Deal is null ? string.Empty : LanguageLocalizer.Instance["DealStage" + Deal.Stage];

    /// <summary>Accent role per stage — blue open, amber negotiating, green won, red lost.</summary>
    public string AccentBrushKey => Deal?.Stage switch
    {
        DealStage.Won => "GreenBrush",
        DealStage.Lost => "RedBrush",
        DealStage.Negotiating => "GoldBrush",
        _ => "BlueBrush",
    };

    /// <summary>
    /// Both chip keys derive from the accent role: Won gives GreenBrush, Lost RedBrush, Negotiating
    /// GoldBrush, and any other stage or no deal at all gives BlueBrush.
    /// </summary>
    public string AccentBgKey => ChipPalette.Soft(AccentBrushKey);
    public string AccentFgKey => ChipPalette.Strong(AccentBrushKey);

    /// <summary>
    /// A deal without an amount, or no deal, shows a dash.
    /// </summary>
    public string AmountText => Deal?.Amount is { } amount ? Money.Format(amount) : "—";

    public string ExpectedText => DateText(Deal?.ExpectedCloseDate);
    /// <summary>
    /// Unlike the other dates, the opening date is blank rather than a dash while no deal is
    /// loaded.
    /// </summary>
    public string OpenedText => Deal is null ? string.Empty : DateText(Deal.CreationTime);
    public string ClosedText => DateText(Deal?.ClosedAt);

    public bool IsLost => Deal?.Stage == DealStage.Lost;

    /// <summary>
    /// Independent of stage: a deal that is not lost but has a reason set still gets a label, while
    /// HasLossReason stays false for it.
    /// </summary>
    public string LossLabel => Deal is not null && Deal.LossReason != CytaVex.Clients.LossReason.None
        ? LanguageLocalizer.Instance["Loss" + Deal.LossReason]
        : string.Empty;

    public bool HasLossReason => IsLost && (Deal?.LossReason ?? CytaVex.Clients.LossReason.None) != CytaVex.Clients.LossReason.None;

    public string LossNote => Deal?.LossNote ?? string.Empty;

    /// <summary>
    /// A score alone is not enough; an explanation of at least one character is also required.
    /// </summary>
    public bool HasScore => Deal?.Score is not null && Deal.ScoreExplanation is { Length: > 0 };

    public string ScoreText => Deal?.Score?.ToString() ?? string.Empty;

    public string ScoreExplanation => Deal?.ScoreExplanation ?? string.Empty;

    /// <summary>Colour role by band — green hot, amber warm, grey cool.</summary>
    public string ScoreBrushKey => Deal?.Score switch
    {
        >= 70 => "GreenBrush",
        >= 40 => "GoldBrush",
        _ => "GrayBrush",
    };

    /// <summary>
    /// Bands are checked from the top: 82 and 70 give GreenBrush, 55 gives GoldBrush, and 39 or a
    /// missing score gives GrayBrush.
    /// </summary>
    public string ScoreBgKey => ChipPalette.Soft(ScoreBrushKey);
    public string ScoreFgKey => ChipPalette.Strong(ScoreBrushKey);

    public bool HasDeal => Deal is not null;

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    public ReactiveCommand<Unit, Unit> OpenClientCommand { get; }

    public ReactiveCommand<Unit, Unit> EditCommand { get; }

    public ReactiveCommand<Unit, Unit> MoveStageCommand { get; }

    protected override Task OnLoadAsync() => LoadAsync();

    /// <summary>
    /// Runs for the first load and again after an editor closes with a result; the deal and its
    /// linked properties are fetched in sequence, the second only when the first found a deal.
    /// </summary>
    private async Task LoadAsync()
    {
        ClearLoadError();
        try
        {
            // Marks the page as loading; the finally block marks it loaded again whether the fetch
            // succeeded or threw.
            Loaded(false);
            Deal = await _deals.GetAsync(_dealId);
            // The collection is replaced rather than cleared, so a missing deal leaves an empty
            // list instead of rows from an earlier load.
            LinkedProperties = Deal is null
                ? new ObservableCollection<DealLinkedPropertyRow>()
                : new ObservableCollection<DealLinkedPropertyRow>((await _deals.GetLinkedPropertiesAsync(_dealId))
                    .Select(link => new DealLinkedPropertyRow(link)));
            // Required because the derived texts read Deal directly; without these notifications
            // the view would keep showing the previous record.
            RaiseRecordState();
        }
        catch (Exception ex)
        {
            // The exception message is used as a localization key rather than shown directly.
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }
        finally
        {
            Loaded(true);
        }
    }

    private async Task OpenClientAsync()
    {
        // Does nothing when no deal is loaded or when _entityUi reports that client pages cannot
        // be opened.
        if (Deal is null || !_entityUi.CanOpen("client"))
        {
            return;
        }

        try
        {
            await _entityUi.OpenDetailAsync(new EntityRef("client", Deal.ClientId));
        }
        catch (Exception ex)
        {
            // Here the raw message is displayed, unlike LoadAsync, which looks it up in the
            // localizer.
            DisplayError(ex.Message);
        }
    }

    private async Task EditAsync()
    {
        // The deal is captured once, so the editor receives the same record even if a reload
        // replaces Deal in the meantime.
        var deal = Deal;
        if (deal is null)
        {
            return;
        }

        // A zero timeout makes this a try-acquire: if an edit or a stage move is already in
        // progress, the request is ignored.
        if (!await _navigationLock.WaitAsync(0))
        {
            return;
        }

        try
        {
            // The editor receives the captured deal inside a DealEditorContext and is resolved
            // through the application service provider.
            var editor = (AddEditDealViewModel)ApplicationServiceProvider.CreateInstance(typeof(AddEditDealViewModel), new DealEditorContext(deal));
            // A null result skips the reload and leaves the current data in place.
            if (await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditDealViewModel>(editor) is null)
            {
                return;
            }

            await LoadAsync();
        }
        finally
        {
            // Runs on every path, including the early return and exceptions, so later edits and
            // stage moves are not blocked.
            _navigationLock.Release();
        }
    }

    private async Task MoveStageAsync()
    {
        var deal = Deal;
        if (deal is null)
        {
            return;
        }

        if (!await _navigationLock.WaitAsync(0))
        {
            return;
        }

        try
        {
            // Same flow as EditAsync, except that the stage editor is created with the deal itself
            // rather than an editor context.
            var editor = (MoveDealStageViewModel)ApplicationServiceProvider.CreateInstance(typeof(MoveDealStageViewModel), deal);
            if (await SlidingContentService.Instance.OpenSlidingContentAsync<MoveDealStageViewModel>(editor) is null)
            {
                return;
            }

            await LoadAsync();
        }
        finally
        {
            _navigationLock.Release();
        }
    }

    /// <summary>
    /// Formats with the localizer's culture as two-digit day, abbreviated month and four-digit
    /// year; a missing date gives a dash.
    /// </summary>
    private static string DateText(DateTime? date) => date is { } d
        ? d.ToString("dd MMM yyyy", LanguageLocalizer.Instance.Culture)
        : "—";

    private void RaiseRecordState()
    {
        // This list must name every property derived from Deal or LinkedProperties; any property
        // left out would not refresh after a load.
        foreach (var property in new[]
        {
            nameof(HasDeal), nameof(Title), nameof(ClientName), nameof(PropertyName), nameof(HasProperty), nameof(StageLabel),
            nameof(AccentBrushKey), nameof(AccentBgKey), nameof(AccentFgKey),
            nameof(AmountText), nameof(ExpectedText), nameof(OpenedText), nameof(ClosedText),
            "IsClosed", nameof(IsLost), nameof(LossLabel), nameof(HasLossReason), nameof(LossNote),
            nameof(HasScore), nameof(ScoreText), nameof(ScoreExplanation), nameof(ScoreBrushKey), nameof(ScoreBgKey), nameof(ScoreFgKey),
            nameof(HasLinkedProperties),
        })
        {
            this.RaisePropertyChanged(property);
        }
    }
}
