/*
 * Loads one campaign by id, then its recipients, a readable list of its segment filter and the
 * name of its saved segment, and exposes them to a read-only panel. Loading runs through
 * OnLoadAsync under the base class's spinner. It runs again after an edit, after each action, and
 * each time background work goes from busy to idle. Most display properties are computed from
 * Campaign and the two collections, so RaiseRecordState has to run after each successful load to
 * notify the view. Send, retry and duplicate are delegated to a handler from the context; with no
 * handler those commands return at once and their Can* flags are false.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Clients;
using CytaVex.Crm;
using CytaVex.Modularity;

namespace CytaVex.Apps.Module.Crm.ViewModels;

/// <summary>
/// État d'une campagne en lecture seule : destinataires, critères du
/// segment, résultat d'envoi et les actions disponibles sur l'état
/// (envoyer, renvoyer les échecs, dupliquer, modifier).
/// </summary>
public class CampaignOverviewViewModel : LazyLoadedViewModelBase, IEntityPage
{
    private readonly ICampaignAppService _campaigns;
    private readonly IClientSegmentService _savedSegments;
    private readonly Guid _campaignId;
    /// <summary>
    /// Optional handler from the context; when it is null, HasActions is false, so CanSend,
    /// CanRetry and CanDuplicate are false and RunAsync returns early.
    /// </summary>
    private readonly Func<CampaignAction, Guid, Task>? _actions;
    /// <summary>
    /// Single-slot lock that EditAsync takes with a zero timeout, so a second edit request while
    /// the editor is open returns immediately instead of opening a second editor.
    /// </summary>
    private readonly SemaphoreSlim _navigationLock = new(1, 1);
    private EmailCampaignDto? campaign;
    private ObservableCollection<CampaignRecipientRow> recipients = new();
    private ObservableCollection<CampaignCriterionRow> criteria = new();
    private string segmentName = string.Empty;

    public CampaignOverviewViewModel(ICampaignAppService campaigns,
        IClientSegmentService savedSegments, CampaignOverviewContext context)
    {
        _campaigns = campaigns;
        _savedSegments = savedSegments;
        _campaignId = context.CampaignId;
        _actions = context.ActionHandler;
        CloseCommand = ReactiveCommand.Create(() =>
            SlidingContentService.Instance.CloseSlidingContent<CampaignOverviewViewModel>());
        EditCommand = ReactiveCommand.CreateFromTask(EditAsync);
        SendCommand = ReactiveCommand.CreateFromTask(() => RunAsync(CampaignAction.Send));
        RetryCommand = ReactiveCommand.CreateFromTask(() => RunAsync(CampaignAction.Retry));
        DuplicateCommand = ReactiveCommand.CreateFromTask(() => RunAsync(CampaignAction.Duplicate));
        // Rechargement à chaque fin de travail en arrière-plan.
        BackgroundWorkService.Instance.WhenAnyValue(work => work.IsBusy)
            .Skip(1)
            .Where(busy => !busy)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(__ => { _ = LoadAsync(); });
        // Spinner central dès l'ouverture, retiré une fois le chargement
        // terminé.
        BeginLoading();
    }

    [Reactive] public EmailCampaignDto? Campaign
    {
        get => campaign;
        set => this.RaiseAndSetIfChanged(ref campaign, value);
    }

    /// <summary>
    /// Falls back to Guid.Empty while no campaign is loaded or the id was not found.
    /// </summary>
    public EntityRef EntityRef => new("campaign", Campaign?.Id ?? Guid.Empty);

    public string? EntityDisplayName => Campaign?.Name ?? string.Empty;

    /// <summary>Destinataires de l'envoi, nom + e-mail + statut.</summary>
    [Reactive] public ObservableCollection<CampaignRecipientRow> Recipients
    {
        get => recipients;
        set => this.RaiseAndSetIfChanged(ref recipients, value);
    }

    /// <summary>Critères du segment figé à la rédaction.</summary>
    [Reactive] public ObservableCollection<CampaignCriterionRow> Criteria
    {
        get => criteria;
        set => this.RaiseAndSetIfChanged(ref criteria, value);
    }

    /// <summary>
    /// Nom du segment nommé d'origine ; vide si la campagne cible un
    /// effectif direct.
    /// </summary>
    [Reactive] public string SegmentName
    {
        get => segmentName;
        set => this.RaiseAndSetIfChanged(ref segmentName, value);
    }

    // ------------------------------------------------------------ affichage

    public bool HasCampaign => Campaign is not null;

    /// <summary>
    /// Computed on read and not tied to collection change events; the view sees a new value only
    /// when RaiseRecordState raises it after a load.
    /// </summary>
    public bool HasRecipients => Recipients.Count > 0;

    public bool HasCriteria => Criteria.Count > 0;

    public string Name => Campaign?.Name ?? string.Empty;

    public string Subject => Campaign?.Subject ?? string.Empty;

    public string Body => Campaign?.Body ?? string.Empty;

    public bool IsDraft => Campaign is { Status: EmailCampaignStatus.Draft };

    public bool IsPaused => Campaign is { Status: EmailCampaignStatus.Paused };

    /// <summary>
    /// With no campaign, the lifted comparison null &gt; 0 is false, so this is false rather than
    /// throwing.
    /// </summary>
    public bool HasFailures => Campaign?.FailedCount > 0;

    /// <summary>
    /// Example: a Paused campaign with a handler present gives true, and SendLabel then shows the
    /// resume text; a Sending or Sent campaign gives false.
    /// </summary>
    public bool CanSend => HasActions && (IsDraft || IsPaused);

    public bool CanRetry => HasActions && HasFailures;

    public bool CanDuplicate => HasActions && HasCampaign;

    /// <summary>
    /// Modifiable tant que la campagne est un brouillon.
    /// </summary>
    public bool CanEdit => IsDraft;

    private bool HasActions => _actions is not null;

    public string SendLabel => LanguageLocalizer.Instance[
        IsPaused ? "CampaignResume" : "CampaignSendNow"];

    /// <summary>
    /// The key is built from the enum name, for example Paused gives "EmailCampaignStatus_Paused".
    /// </summary>
    public string StatusLabel => Campaign is null
        ? string.Empty
        : LanguageLocalizer.Instance["EmailCampaignStatus_" + Campaign.Status];

    /// <summary>Jeton du pinceau GrayBrush/BlueBrush/GoldBrush/GreenBrush.</summary>
    public string StatusBrushKey => Campaign?.Status switch
    {
        EmailCampaignStatus.Draft => "GrayBrush",
        EmailCampaignStatus.Sending => "BlueBrush",
        EmailCampaignStatus.Paused => "GoldBrush",
        EmailCampaignStatus.Sent => HasFailures ? "GoldBrush" : "GreenBrush",
        _ => "GrayBrush",
    };

    /// <summary>
    /// Chip colours follow StatusBrushKey; for example, a Sent campaign with FailedCount 2 maps to
    /// GoldBrush, and both chip keys derive from that.
    /// </summary>
    public string StatusBgKey => ChipPalette.Soft(StatusBrushKey);

    public string StatusFgKey => ChipPalette.Strong(StatusBrushKey);

    /// <summary>
    /// A campaign without SentAt, or no campaign, shows a dash.
    /// </summary>
    public string SentAtText => Campaign?.SentAt is { } at
        ? at.ToString("dd MMM yyyy HH:mm", LanguageLocalizer.Instance.Culture)
        : "—";

    /// <summary>
    /// With no campaign, the null-conditional yields null and the dash is used; a real count of 0
    /// shows "0".
    /// </summary>
    public string RecipientCountText => Campaign?.RecipientCount.ToString() ?? "—";

    public string SentCountText => Campaign?.SentCount.ToString() ?? "—";

    public string FailedCountText => Campaign?.FailedCount.ToString() ?? "—";

    public string SkippedCountText => Campaign?.SkippedCount.ToString() ?? "—";

    // ------------------------------------------------------------ commandes

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    public ReactiveCommand<Unit, Unit> EditCommand { get; }

    public ReactiveCommand<Unit, Unit> SendCommand { get; }

    public ReactiveCommand<Unit, Unit> RetryCommand { get; }

    public ReactiveCommand<Unit, Unit> DuplicateCommand { get; }

    /// <summary>Point d'entrée du chargement sous spinner central.</summary>
    protected override Task OnLoadAsync() => LoadAsync();

    // ------------------------------------------------------------ mécanique

    public async Task LoadAsync()
    {
        // Clears any earlier error first so a message from a failed load does not stay visible
        // after a successful reload.
        ClearLoadError();
        try
        {
            Campaign = await _campaigns.GetAsync(_campaignId);
            // When the campaign no longer exists, the collections and segment name are reset so
            // rows from an earlier load are not left on screen.
            if (Campaign is null)
            {
                Recipients = new ObservableCollection<CampaignRecipientRow>();
                Criteria = new ObservableCollection<CampaignCriterionRow>();
                SegmentName = string.Empty;
            }
            else
            {
                // Recipients, criteria and segment name are fetched only for an existing campaign,
                // in that order; an exception from the first two stops the load before
                // RaiseRecordState.
                var recipientDtos = await _campaigns.GetRecipientsAsync(_campaignId);
                Recipients = new ObservableCollection<CampaignRecipientRow>(
                    recipientDtos.Select(recipient => new CampaignRecipientRow(recipient)));
                Criteria = new ObservableCollection<CampaignCriterionRow>(
                    Describe(Campaign.Filter));
                SegmentName = await ResolveSegmentNameAsync(Campaign.SegmentId);
            }
            // Reached only if every await above completed; it notifies all computed properties at
            // once after Campaign and the collections are set.
            RaiseRecordState();
        }
        catch (Exception ex)
        {
            // Un chargement en échec s'affiche au lieu de remonter.
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }
    }

    /// <summary>
    /// Nom du segment nommé d'origine, vide si la campagne cible un
    /// effectif direct.
    /// </summary>
    private async Task<string> ResolveSegmentNameAsync(Guid? segmentId)
    {
        // A campaign with no segment id gets an empty name without calling the segment service.
        if (segmentId is not { } id)
        {
            return string.Empty;
        }
        try
        {
            // A null result and a thrown exception both end as an empty string, so a missing
            // segment never fails the whole load.
            return (await _savedSegments.GetAsync(id))?.Name ?? string.Empty;
        }
        catch (Exception)
        {
            // Un segment supprimé depuis rend seulement un libellé vide.
            return string.Empty;
        }
    }

    /// <summary>
    /// Une ligne par critère réellement renseigné. Les critères désignés
    /// par un identifiant n'affichent qu'une mention générique.
    /// </summary>
    private static List<CampaignCriterionRow> Describe(SegmentFilterDto filter)
    {
        var rows = new List<CampaignCriterionRow>();
        var loc = LanguageLocalizer.Instance;
        // Skips null or whitespace values, so only filled criteria produce a row; the order of the
        // calls below is the display order.
        void Add(string labelKey, string? value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                rows.Add(new CampaignCriterionRow(loc[labelKey], value));
            }
        }
        Add("Status", filter.Status is { } status ? loc[status.ToString()] : null);
        Add("Source", filter.Source is { } source ? loc[source.ToString()] : null);
        Add("City", filter.City);
        // Budgets are formatted with group separators and no decimals in the localizer's culture.
        Add("BudgetAtLeast", filter.BudgetAtLeast is { } low
            ? low.ToString("N0", loc.Culture) : null);
        Add("BudgetAtMost", filter.BudgetAtMost is { } high
            ? high.ToString("N0", loc.Culture) : null);
        Add("PreferredPropertyKind", filter.PreferredPropertyKind is { } kind
            ? loc[kind.ToString()] : null);
        Add("NotContactedSince", filter.NotContactedSince is { } since
            ? since.ToString("dd MMM yyyy", loc.Culture) : null);
        // The day count is turned into a sentence by Plural.Sentence, which is given a singular
        // key and a plural key.
        Add("NotContactedForDays", filter.NotContactedForDays is { } days
            ? Plural.Sentence(days, "CampaignSilenceOne", "CampaignSilenceMany") : null);
        // Tags show only how many are selected; for example, three tag ids give "3".
        Add("Tags", filter.TagIds.Count > 0 ? filter.TagIds.Count.ToString() : null);
        // Criteria given by an id show the generic CampaignCriterionSet text, not the id itself.
        Add("AssignedTo", filter.AssignedToUserId is not null
            ? loc["CampaignCriterionSet"] : null);
        Add("Group", filter.GroupId is not null ? loc["CampaignCriterionSet"] : null);
        Add("Profession", filter.ProfessionId is not null
            ? loc["CampaignCriterionSet"] : null);
        Add("Project", filter.PreferredProjectId is not null
            ? loc["CampaignCriterionSet"] : null);
        return rows;
    }

    private async Task EditAsync()
    {
        // Copied once so the null check and the editor context use the same campaign even if a
        // reload replaces Campaign meanwhile.
        var campaign = Campaign;
        // WaitAsync(0) returns false at once when an edit is already in progress, and the method
        // then exits without releasing.
        if (campaign is null || !await _navigationLock.WaitAsync(0))
        {
            return;
        }
        try
        {
            // The editor view model is built by the application service provider with a context
            // that wraps the current campaign.
            var vm = (AddEditCampaignViewModel)ApplicationServiceProvider.CreateInstance(
                typeof(AddEditCampaignViewModel),
                new object[] { new CampaignEditorContext(campaign, null, null, false) });
            await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditCampaignViewModel>(
                vm, false, false, true, true);
            // Reloads after the sliding editor's task completes so changes saved there appear
            // here.
            await LoadAsync();
        }
        finally
        {
            // Released in finally so an exception from the editor or the reload does not block
            // every later edit.
            _navigationLock.Release();
        }
    }

    private async Task RunAsync(CampaignAction action)
    {
        // Does nothing before a campaign is loaded or when no handler was supplied.
        if (Campaign is null || _actions is null)
        {
            return;
        }
        try
        {
            // The handler gets the action and the campaign id; a failure in it or in the reload is
            // shown with the exception message used as a localization key.
            await _actions(action, _campaignId);
            await LoadAsync();
        }
        catch (Exception ex)
        {
            DisplayError(LanguageLocalizer.Instance[ex.Message]);
        }
    }

    private void RaiseRecordState()
    {
        // This list has to name each computed property that reads Campaign or the collections; one
        // left out keeps its old value in the view after a reload.
        foreach (var name in new[]
        {
            nameof(HasCampaign), nameof(HasRecipients), nameof(HasCriteria),
            nameof(Name), nameof(Subject), nameof(Body), nameof(IsDraft),
            nameof(IsPaused), nameof(HasFailures), nameof(CanSend),
            nameof(CanRetry), nameof(CanDuplicate), nameof(CanEdit), nameof(SendLabel),
            nameof(StatusLabel), nameof(StatusBrushKey),
            nameof(StatusBgKey), nameof(StatusFgKey), nameof(SentAtText),
            nameof(RecipientCountText), nameof(SentCountText), nameof(FailedCountText),
            nameof(SkippedCountText),
        })
        {
            this.RaisePropertyChanged(name);
        }
    }
}
