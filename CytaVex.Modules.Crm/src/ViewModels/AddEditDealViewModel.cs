using System.Reactive;
using System.Reactive.Linq;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Clients;
using CytaVex.Crm;
using CytaVex.Crm.Dtos;
using CytaVex.Users;
using CytaVex.Users.Dto;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.Module.Crm.ViewModels;

/// <summary>
/// The deal editor, shown as a sliding panel. A new deal starts without a client until the
/// agent picks one (a preset client is allowed). The property is a combo over the agency's
/// available inventory, each option tagged with whether that property suits the picked
/// client; picking one pre-fills an empty title and an empty amount.
/// </summary>
public class AddEditDealViewModel : LazyLoadedViewModelBase
{
    public AddEditDealViewModel(IDealAppService deals, IClientAppService clients,
        IPropertyMatchingAppService matching, IUserAppService users,
        DealEditorContext? context = null)
    {
        _deals = deals;
        _clients = clients;
        _matching = matching;
        _users = users;
        _edit = context?.Edit;
        _presetClientId = context?.PresetClientId;

        SaveCommand = ReactiveCommand.CreateFromTask(SaveAsync);
        CancelCommand = ReactiveCommand.Create(() =>
            SlidingContentService.Instance.CloseSlidingContent<AddEditDealViewModel>());

        // Skip(1) drops the value that WhenAnyValue replays on subscribe, so only later changes
        // refresh the editor state.
        this.WhenAnyValue(x => x.EditTitle).Skip(1).Subscribe(_ => RaiseEditorState());
        this.WhenAnyValue(x => x.EditProperty).Skip(1).Subscribe(PrefillFrom);

        // A client change re-derives the suitability tags — but not while the editor is
        // still loading itself ("the first selection" is setup, not a user change).
        this.WhenAnyValue(x => x.EditClient).Skip(1).Subscribe(client =>
        {
            // While OnLoadAsync is assigning the preset or edited client, the refresh is left to
            // OnLoadAsync itself.
            if (!_loading)
            {
                // Fire-and-forget: exceptions are caught and logged inside RefreshPropertiesAsync,
                // so none escape this discarded task.
                _ = RefreshPropertiesAsync();
            }

            RaiseEditorState();
        });

        BeginLoading();
    }

    private const int PortfolioCap = 2000;

    private readonly IDealAppService _deals;
    private readonly IClientAppService _clients;
    private readonly IPropertyMatchingAppService _matching;
    private readonly IUserAppService _users;
    private readonly DealDto? _edit;
    private readonly Guid? _presetClientId;
    private bool _restoring;
    private bool _loading;
    private int _propertiesVersion;

    public bool IsEditingExisting => _edit != null;
    /// <summary>
    /// Re-raised by RaiseEditorState, though it depends only on _edit, which is fixed at
    /// construction.
    /// </summary>
    public string EditorTitle => LanguageLocalizer.Instance[IsEditingExisting ? "EditDeal" : "NewDeal"];

    // ---- Editor fields -----------------------------------------------------

    [Reactive] public List<ClientOption> Clients { get; set; } = [];
    [Reactive] public ClientOption? EditClient { get; set; }

    /// <summary>The agency's available inventory, the client's own matches first.</summary>
    [Reactive] public PropertyOption? EditProperty { get; set; }
    [Reactive] public List<PropertyOption> Properties { get; set; } = [];
    [Reactive] public bool IsRefreshingProperties { get; set; }

    [Reactive] public string EditTitle { get; set; } = string.Empty;
    [Reactive] public decimal? EditAmount { get; set; }
    [Reactive] public DateTime? EditExpected { get; set; } = DateTime.Now.Date.AddMonths(1);
    [Reactive] public DealStageOption? EditStage { get; set; }
    [Reactive] public UserDto? EditAssignee { get; set; }
    [Reactive] public List<UserDto> AssignableUsers { get; set; } = [];

    public IReadOnlyList<DealStageOption> Stages { get; } =
    [
        new(DealStage.Opened, "DealStageOpened"),
        new(DealStage.Qualified, "DealStageQualified"),
        new(DealStage.Viewing, "DealStageViewing"),
        new(DealStage.Offer, "DealStageOffer"),
        new(DealStage.Negotiating, "DealStageNegotiating"),
        new(DealStage.Won, "DealStageWon"),
        new(DealStage.Lost, "DealStageLost"),
    ];

    /// <summary>Why the deal cannot be saved yet, or empty when it can (title and client are
    /// required).</summary>
    public string ValidationMessage
    {
        get
        {
            var language = LanguageLocalizer.Instance;
            if (EditClient == null)
            {
                return language["DealNeedsClient"];
            }

            return string.IsNullOrWhiteSpace(EditTitle) ? language["DealNeedsTitle"] : string.Empty;
        }
    }

    public bool HasValidationMessage => !string.IsNullOrEmpty(ValidationMessage);
    public bool CanSaveDeal => !HasValidationMessage;
    [Reactive] public string EditorError { get; set; } = string.Empty;
    public bool HasEditorError => !string.IsNullOrEmpty(EditorError);

    public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }

    protected override async Task OnLoadAsync()
    {
        Loaded(false);
        var clients = await _clients.GetAllClientsWithNoIncludeAsync();
        Clients = clients.Select(c => new ClientOption(c.Id, c.FullName))
            .OrderBy(c => c.Name)
            .ToList();
        AssignableUsers = await _users.GetAllUsers();

        _loading = true;
        // A preset client applies only to a new deal; an edit always uses the deal's own client.
        if (_edit == null && _presetClientId is { } preset)
        {
            EditClient = Clients.FirstOrDefault(c => c.Id == preset);
        }

        if (_edit is { } deal)
        {
            // A client missing from the list leaves EditClient null, and the editor then asks for
            // a client before saving.
            EditClient = Clients.FirstOrDefault(c => c.Id == deal.ClientId);
            EditTitle = deal.Title;
            EditAmount = deal.Amount;
            EditExpected = deal.ExpectedCloseDate;
            // An unknown stage leaves EditStage null, and SaveAsync then skips the stage update.
            EditStage = Stages.FirstOrDefault(s => s.Value == deal.Stage);
            EditAssignee = AssignableUsers.FirstOrDefault(u => u.Id == deal.AssignedToUserId);
        }
        else
        {
            // New deals start at the first stage, Opened.
            EditStage = Stages[0];
        }

        _loading = false;
        await RefreshPropertiesAsync();
        // Runs only after _loading is cleared, so the EditClient assignments above never start a
        // second property refresh; this one call loads the list once the client is known.
        if (_edit is { PropertyId: { } linkedId } editing)
        {
            // _restoring stops PrefillFrom from writing the property's name and price over the
            // title and amount just restored from the deal.
            _restoring = true;
            EditProperty = PropertyOf(linkedId, editing);
            _restoring = false;
        }

        RaiseEditorState();
        Loaded(true);
    }

    /// <summary>The linked property as an option — from the current suitability list, or
    /// synthesized from the deal itself (kind + name) so an edit never renders its property
    /// blank when the inventory listing doesn't carry it.</summary>
    private PropertyOption PropertyOf(Guid propertyId, DealDto deal)
    {
        if (Properties.FirstOrDefault(p => p.Dto.PropertyId == propertyId) is { } fromList)
        {
            return fromList;
        }

        var synthesized = new PropertyOption(new PropertyMatchDto
        {
            PropertyId = propertyId,
            Kind = deal.PropertyKind ?? default,
            Name = deal.PropertyName
        }, suitsClient: false);
        // A synthesized option is put at the top of the list so the combo can display it as the
        // selected item.
        Properties = [synthesized, .. Properties];
        return synthesized;
    }

    /// <summary>Recomputes the inventory list: available properties, suitable for the
    /// client first, the chosen property pinned even if it has since left the listing.</summary>
    private async Task RefreshPropertiesAsync()
    {
        var version = ++_propertiesVersion;
        IsRefreshingProperties = true;
        try
        {
            var available = await _matching.SearchAvailableAsync(maxResults: PortfolioCap);
            var suited = new HashSet<Guid>();
            if (EditClient is { } picked)
            {
                // The suitability set is built only when a client is picked; with no client every
                // option is tagged as not suiting.
                foreach (var match in await _matching.FindMatchesForClientAsync(picked.Id, PortfolioCap))
                {
                    suited.Add(match.PropertyId);
                }
            }
            // A refresh overtaken by a newer client pick leaves the list to it.
            if (version != _propertiesVersion) return;

            var options = available
                .Select(p => new PropertyOption(p, suitsClient: suited.Contains(p.PropertyId)))
                .OrderByDescending(p => p.SuitsClient)
                .ThenBy(p => p.ProjectName)
                .ThenBy(p => p.Name)
                .ToList();

            if (EditProperty is { } chosen)
            {
                var existing = options.FirstOrDefault(p => p.Dto.PropertyId == chosen.Dto.PropertyId);
                if (existing == null)
                {
                    // A chosen property missing from the fresh listing is put back first, so the
                    // selection survives a client change.
                    options.Insert(0, chosen);
                }

                Properties = options;
                // The options are new objects, so reassigning EditProperty fires PrefillFrom; the
                // flag keeps that from counting as a fresh pick.
                _restoring = true;      // restore the selection without re-triggering the prefill
                EditProperty = existing ?? chosen;
                _restoring = false;
            }
            else
            {
                Properties = options;
            }
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Loading the deal editor's property list failed");
            if (version != _propertiesVersion) return;
            // On failure the list is emptied rather than left stale; EditProperty keeps its value.
            Properties = [];
        }
        finally
        {
            IsRefreshingProperties = false;
        }
    }

    /// <summary>Picking a property pre-fills an empty title with its name and an empty
    /// amount with its price; typed values are never overwritten.</summary>
    private void PrefillFrom(PropertyOption? property)
    {
        if (property != null && !_restoring)
        {
            if (string.IsNullOrWhiteSpace(EditTitle))
            {
                EditTitle = property.Name;
            }

            // A price of zero or less is not copied, so the amount stays empty for the agent to
            // fill in.
            if (EditAmount is null && property.Dto.Price > 0)
            {
                EditAmount = property.Dto.Price;
            }
        }

        // Runs even for a null or restored pick, so the save state always follows the selection.
        RaiseEditorState();
    }

    private void RaiseEditorState()
    {
        this.RaisePropertyChanged(nameof(ValidationMessage));
        this.RaisePropertyChanged(nameof(HasValidationMessage));
        this.RaisePropertyChanged(nameof(CanSaveDeal));
        this.RaisePropertyChanged(nameof(EditorTitle));
    }

    private async Task SaveAsync()
    {
        // This repeats the CanSaveDeal check because the command runs no matter what CanSaveDeal
        // says.
        if (EditClient is not { } client || !CanSaveDeal)
        {
            return;
        }

        EditorError = string.Empty;
        try
        {
            var saved = await _deals.SaveAsync(new SaveDealDto
            {
                Id = _edit?.Id ?? Guid.Empty,
                RowVersion = _edit?.RowVersion,
                ClientId = client.Id,
                Title = EditTitle,
                PropertyKind = EditProperty?.Dto.Kind,
                PropertyId = EditProperty?.Dto.PropertyId,
                PropertyName = EditProperty?.Name,
                Amount = EditAmount,
                ExpectedCloseDate = EditExpected,
                AssignedToUserId = EditAssignee?.Id
            });

            // The stage is set in a separate call after the save, and only when it differs from
            // the stage the server returned. If the save succeeds but this call fails, the deal
            // exists and the editor stays open showing the error.
            if (EditStage is { } stage && stage.Value != saved.Stage)
            {
                await _deals.SetStageAsync(saved.Id, stage.Value);
            }

            SlidingContentService.Instance.CloseSlidingContent<AddEditDealViewModel>(this);
        }
        catch (Exception ex)
        {
            // The property changed event is raised by hand because HasEditorError is computed and
            // not reactive.
            EditorError = ex.Message;
            this.RaisePropertyChanged(nameof(HasEditorError));
        }
    }
}

/// <summary>One reassignment target, labeled with its party type.</summary>
public sealed class FollowUpPartyOption
{
    public FollowUpPartyOption(PartyType type, Guid id, string name)
    {
        Type = type;
        Id = id;
        Name = name;
    }

    public PartyType Type { get; }
    public Guid Id { get; }
    public string Name { get; }
}

/// <summary>A follow-up party-type option, labeled through the shared resource set.</summary>
public sealed class PartyTypeOption
{
    private readonly string _resourceKey;

    public PartyTypeOption(PartyType value, string resourceKey)
    {
        _resourceKey = resourceKey;
        Value = value;
    }

    public PartyType Value { get; }
    public string Label => LanguageLocalizer.Instance[_resourceKey];
}
