using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Crm;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Crm.ViewModels;

/// <summary>
/// What the campaign editor is opened to do.
/// </summary>
/// <param name="Edit">The campaign to edit; null creates a new one.</param>
/// <param name="Filter">A segmentation filter the campaign starts from.</param>
/// <param name="Segment">A saved segment it starts from, when one is resolved already.</param>
/// <param name="PickSegment">Lets the user choose a saved segment inside the editor.</param>
public sealed record CampaignEditorContext(
    EmailCampaignDto? Edit = null,
    SegmentFilterDto? Filter = null,
    ClientSegmentDto? Segment = null,
    bool PickSegment = false);

/// <summary>
/// Edits one email campaign: its name, subject, body and target segment.
///
/// The target segment is a reusable <see cref="ClientSegmentDto"/>; when none is
/// linked, the free filter the caller passes in stands in for it, so a campaign
/// can still be sent to an ad-hoc selection.
///
/// The target is only counted, never fetched client by client.
/// </summary>
public class AddEditCampaignViewModel : LazyLoadedViewModelBase
{
    private readonly ICampaignAppService _campaigns;
    private readonly ICrmSegmentationAppService _segments;
    private readonly IClientSegmentService _savedSegments;
    private readonly EmailCampaignDto? _edit;
    private SegmentFilterDto _filter;
    private Guid? _segmentId;

    /// <param name="campaigns">Campaigns.</param>
    /// <param name="segments">Segmentation, for the target count.</param>
    /// <param name="savedSegments">Saved segments, for the target picker.</param>
    /// <param name="context">What to edit, and what the target starts from.</param>
    public AddEditCampaignViewModel(
        ICampaignAppService campaigns,
        ICrmSegmentationAppService segments,
        IClientSegmentService savedSegments,
        CampaignEditorContext? context = null)
    {
        _campaigns = campaigns;
        _segments = segments;
        _savedSegments = savedSegments;
        _edit = context?.Edit;
        // The edited campaign's own filter comes first, then the caller's filter, then the
        // caller's segment's filter, then an empty filter, so the target is never null.
        _filter = context?.Edit?.Filter
            ?? context?.Filter
            ?? context?.Segment?.Filter
            ?? new SegmentFilterDto();
        // The segment id follows the same order: the edited campaign's id, then the caller's
        // segment.
        _segmentId = context?.Edit?.SegmentId ?? context?.Segment?.Id;
        PicksSegment = context?.PickSegment ?? false;

        if (_edit is not null)
        {
            Name = _edit.Name;
            Subject = _edit.Subject;
            Body = _edit.Body;
        }

        SaveCommand = ReactiveCommand.CreateFromTask(() => SaveAsync(send: false));
        SaveAndSendCommand = ReactiveCommand.CreateFromTask(() => SaveAsync(send: true));
        CancelCommand = ReactiveCommand.Create(() =>
            SlidingContentService.Instance.CloseSlidingContent<AddEditCampaignViewModel>(null));

        // CanSave is computed, so the view hears about it only through this subscription.
        this.WhenAnyValue(x => x.Name, x => x.Subject)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(CanSave)));

        // Each pick starts a recount that is not awaited. ApplySegmentAsync catches its own
        // errors, so none go unobserved.
        this.WhenAnyValue(x => x.SelectedSegment)
            .Skip(1) // the initial value must not replace the target the editor started with
            .Subscribe(segment => _ = ApplySegmentAsync(segment));

        BeginLoading();
    }

    protected override async Task OnLoadAsync()
    {
        if (PicksSegment)
        {
            SavedSegments = await _savedSegments.GetAllAsync();
            // HasSavedSegments is computed and is not raised by the SavedSegments setter.
            this.RaisePropertyChanged(nameof(HasSavedSegments));

            // CanSave depends on whether there is anything to pick; with nothing to pick, the free
            // filter is the target.
            this.RaisePropertyChanged(nameof(CanSave));
        }

        await RecountAsync();
    }

    private async Task RecountAsync()
    {
        TargetCount = await _segments.CountAsync(_filter);
        // TargetCountText is computed, so it has to be raised by hand after every count.
        this.RaisePropertyChanged(nameof(TargetCountText));
    }

    /// <summary>Targets the campaign at a saved segment.</summary>
    /// <param name="segment">The segment, or null to revert to the free filter.</param>
    private async Task ApplySegmentAsync(ClientSegmentDto? segment)
    {
        // Clearing the pick falls back to an empty filter, not to the filter the editor opened
        // with.
        _filter = segment?.Filter ?? new SegmentFilterDto();
        _segmentId = segment?.Id;
        // CanSave depends on SelectedSegment, which the Name/Subject subscription does not watch,
        // so it is raised here.
        this.RaisePropertyChanged(nameof(CanSave));

        try
        {
            await RecountAsync();
        }
        catch (Exception ex)
        {
            // The exception message is used as a localization key.
            EditorError = LanguageLocalizer.Instance[ex.Message];
            this.RaisePropertyChanged(nameof(HasError));
        }
    }

    /// <summary>Whether the target segment is chosen here rather than fixed by the caller.</summary>
    public bool PicksSegment { get; }

    /// <summary>Saved segments the target can be picked from.</summary>
    [Reactive]
    public List<ClientSegmentDto> SavedSegments { get; set; } = new();

    /// <summary>True when there is at least one saved segment to pick.</summary>
    public bool HasSavedSegments => SavedSegments.Count > 0;

    /// <summary>The saved segment the campaign is targeted at; null keeps the free filter.</summary>
    [Reactive]
    public ClientSegmentDto? SelectedSegment { get; set; }

    /// <summary>"New campaign" or "Edit campaign".</summary>
    public string EditorTitle => LanguageLocalizer.Instance[_edit is null ? "CampaignNew" : "CampaignEdit"];

    /// <summary>The internal campaign name.</summary>
    [Reactive]
    public string Name { get; set; } = string.Empty;

    /// <summary>The email subject.</summary>
    [Reactive]
    public string Subject { get; set; } = string.Empty;

    /// <summary>The body. Tokens are expanded per recipient.</summary>
    [Reactive]
    public string Body { get; set; } = string.Empty;

    /// <summary>How many clients the target selects.</summary>
    [Reactive]
    public int TargetCount { get; set; }

    /// <summary>"This campaign reaches X clients" — counted, never fetched.</summary>
    public string TargetCountText => string.Format(
        LanguageLocalizer.Instance["CampaignTargetCountFormat"], TargetCount);

    /// <summary>The tokens the send substitutes, to tell the user what is available.</summary>
    public string TokenHint => LanguageLocalizer.Instance["CampaignTokenHint"];

    /// <summary>A message about the last action.</summary>
    [Reactive]
    public string EditorError { get; set; } = string.Empty;

    /// <summary>True when <see cref="EditorError"/> holds a message.</summary>
    public bool HasError => !string.IsNullOrWhiteSpace(EditorError);

    /// <summary>True when the campaign can be saved: it has a name and a subject.</summary>
    public bool CanSave => !string.IsNullOrWhiteSpace(Name)
        && !string.IsNullOrWhiteSpace(Subject)
        // a picker with saved segments must have a segment chosen; otherwise,
        // the free filter the caller passed in is the target
        && (!PicksSegment || !HasSavedSegments || SelectedSegment is not null);

    /// <summary>Saves the campaign and closes the editor.</summary>
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> SaveCommand { get; }

    /// <summary>Saves the campaign and sends it straight away.</summary>
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> SaveAndSendCommand { get; }

    /// <summary>Closes the editor without saving.</summary>
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CancelCommand { get; }

    /// <summary>
    /// Saves the campaign.
    /// </summary>
    /// <param name="send">True to send it to its target after saving.</param>
    private async Task SaveAsync(bool send)
    {
        // The commands are built without a can-execute condition, so this check is what stops an
        // invalid save.
        if (!CanSave) return;
        EditorError = string.Empty;

        try
        {
            var saved = await _campaigns.SaveAsync(new SaveCampaignDto
            {
                Id = _edit?.Id,
                RowVersion = _edit?.RowVersion,
                Name = Name,
                Subject = Subject,
                Body = Body,
                Filter = _filter,
                SegmentId = _segmentId
            });

            // Sending uses the id the save returned, so a new campaign gets its id before it is
            // sent. If the send throws, the campaign stays saved and the editor stays open showing
            // the error.
            if (send)
                saved = await _campaigns.SendAsync(saved.Id, null, default);

            // The editor closes with itself as the result. Cancel passes null, so the caller can
            // tell a save from a cancel.
            SlidingContentService.Instance.CloseSlidingContent<AddEditCampaignViewModel>(this);
        }
        catch (Exception ex)
        {
            EditorError = LanguageLocalizer.Instance[ex.Message];
            this.RaisePropertyChanged(nameof(HasError));
        }
    }
}
