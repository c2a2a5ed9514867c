/*
 * Holds the state of a client filter popup: group, profession and tag pickers, each with its own
 * search box, plus a status choice and an overdue-follow-up switch. The full lists arrive through
 * SetGroups, SetProfessions and SetTags. Each search text change is throttled by 150 ms, and the
 * matching list is then rebuilt on the main thread into the Searched collection that the view
 * binds to. FilterCommand turns the current selections into a FilterClientModel, counts the
 * criteria that are set and hands the model to the parent list view model. ResetCommand clears
 * every choice and hands it null.
 */
using Avalonia.Controls.Primitives;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Clients;
using CytaVex.Apps.Module.Clients.Models;
using CytaVex.Clients.Dtos;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace CytaVex.Apps.Module.Clients.ViewModels;

public class FilterClientPopupViewModel : ViewModelBase
{
    /// <summary>
    /// Receives every FilterClients call made by FilterCommand and ResetCommand.
    /// </summary>
    readonly ClientListViewModel _parentVm;
    [Reactive]
    public bool IsThereSelectedGroup { get; set; }
    [Reactive]
    public bool IsThereSelectedProfession { get; set; }
    [Reactive]
    public bool IsThereSelectedTag { get; set; }
    [Reactive]
    public bool IsGroupsPopupOpen { get; set; } = false;
    [Reactive]
    public bool IsProfessionsPopupOpen { get; set; } = false;
    [Reactive]
    public bool IsTagsPopupOpen { get; set; } = false;

    [Reactive]
    public string SearchGroupText { get; set; }
    [Reactive]
    public bool IsGroupSearching { get; set; }

    [Reactive]
    public string SearchProfessionText { get; set; }
    [Reactive]
    public bool IsProfessionSearching { get; set; }

    [Reactive]
    public string SearchTagText { get; set; }
    [Reactive]
    public bool IsTagSearching { get; set; }


    [Reactive]
    public ObservableCollection<GroupDto> SearchedGroups { get; set; }

    /// <summary>
    /// Full group list from SetGroups; search results are always built from it, and it stays empty
    /// until SetGroups is called.
    /// </summary>
    private List<GroupDto> _groups = new List<GroupDto>();

    [Reactive]
    public ObservableCollection<ProfessionDto> SearchedProfessions { get; set; }

    private List<ProfessionDto> _professions = new List<ProfessionDto>();

    [Reactive]
    public ObservableCollection<TagDto> SearchedTags { get; set; }

    private List<TagDto> _tags = new List<TagDto>();

    [Reactive]
    public GroupDto SelectedGroup { get; set; }
    [Reactive]
    public ProfessionDto SelectedProfession { get; set; }
    [Reactive]
    public TagDto SelectedTag { get; set; }

    /// <summary>Statuses offered by the status choice of the filter fields.</summary>
    public IReadOnlyList<ClientStatus> Statuses { get; } = Enum.GetValues<ClientStatus>().Distinct().ToArray();
    [Reactive]
    public ClientStatus? SelectedStatus { get; set; }
    [Reactive]
    public bool OnlyOverdueFollowUps { get; set; }

    /// <summary>Number of criteria applied by the last filter, shown on the filter button.</summary>
    [Reactive]
    public int ActiveCount { get; set; }

    public FilterClientPopupViewModel(ClientListViewModel clientVm)
    {
        _parentVm = clientVm;

        // WhenAnyValue emits the current value on subscription, so each IsThereSelected flag is
        // correct from the start and follows every later select, unselect or reset.
        this.WhenAnyValue(x => x.SelectedGroup)
            .Subscribe(selectedGroup =>
            {
                IsThereSelectedGroup =
                    (selectedGroup is not null
                );
            });

        this.WhenAnyValue(x => x.SelectedProfession)
            .Subscribe(selectedProfession =>
            {
                IsThereSelectedProfession =
                    (selectedProfession is not null
                );
            });

        this.WhenAnyValue(x => x.SelectedTag)
            .Subscribe(selectedTags =>
            {
                IsThereSelectedTag =
                    (selectedTags is not null
                );
            });

        // Throttle passes a value only after 150 ms without a new one, so typing "acme" quickly
        // refreshes once with "acme". ObserveOn brings the timer-thread value back to the UI
        // thread before the bound collection is replaced. The initial null text also passes
        // through, filling SearchedGroups with the full list.
        this.WhenAnyValue(x => x.SearchGroupText)
            .Throttle(TimeSpan.FromMilliseconds(150))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(async searchText =>
            {
                // RefreshSearchedGroups finishes synchronously, so the flag is set and cleared
                // within the same main-thread step.
                IsGroupSearching = true;
                await RefreshSearchedGroups();
                IsGroupSearching = false;
            });

        this.WhenAnyValue(x => x.SearchProfessionText)
            .Throttle(TimeSpan.FromMilliseconds(150))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(async searchText =>
            {
                IsProfessionSearching = true;
                await RefreshSearchedProfessions();
                IsProfessionSearching = false;
            });

        this.WhenAnyValue(x => x.SearchTagText)
            .Throttle(TimeSpan.FromMilliseconds(150))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(async searchText =>
            {
                IsTagSearching = true;
                await RefreshSearchedTags();
                IsTagSearching = false;
            });
    }

    /// <summary>
    /// Each read of this property builds a new command.
    /// </summary>
    public ReactiveCommand<Avalonia.Controls.Primitives.Popup, Unit> FilterCommand => ReactiveCommand.CreateFromTask(async (Avalonia.Controls.Primitives.Popup popup) =>
    {
        // A null popup parameter skips closing and still applies the filter.
        popup?.Close();

        FilterClientModel filterModel = new FilterClientModel
        {
            GroupId = SelectedGroup?.Id,
            ProfessionId = SelectedProfession?.Id,
            TagId = SelectedTag?.Id,
            Status = SelectedStatus,
            OnlyOverdueFollowUps = OnlyOverdueFollowUps,
        };
        // Status is a nullable enum, so an unset status is boxed as null and is not counted.
        // Example: a group and a status are set and the overdue switch is on, giving 2 + 1 = 3.
        ActiveCount = new object[] { filterModel.GroupId, filterModel.ProfessionId, filterModel.TagId, filterModel.Status }
            .Count(v => v is not null) + (OnlyOverdueFollowUps ? 1 : 0);
        await _parentVm.FilterClients(filterModel);
    });

    public ReactiveCommand<Avalonia.Controls.Primitives.Popup, Unit> ResetCommand => ReactiveCommand.CreateFromTask(async (Avalonia.Controls.Primitives.Popup popup) =>
    {
        popup?.Close();
        // Setting the selections to null also drives the IsThereSelected flags back to false
        // through the constructor subscriptions.
        SelectedGroup = null;
        SelectedStatus = null;
        OnlyOverdueFollowUps = false;
        ActiveCount = 0;
        SelectedProfession = null;
        SelectedTag = null;
        // Emptying the search texts runs the throttled refreshes, which restore the full lists
        // about 150 ms later.
        SearchGroupText = string.Empty;
        SearchProfessionText = string.Empty;
        SearchTagText = string.Empty;
        // Null tells the parent that no filter applies, in place of an empty FilterClientModel.
        await _parentVm.FilterClients(null);
    });

    /// <summary>
    /// Selecting closes that picker's dropdown, but unselecting leaves the dropdown state as it is.
    /// </summary>
    public ReactiveCommand<GroupDto, Unit> SelectGroupCommand => ReactiveCommand.CreateFromTask(async (GroupDto selectedGroup) =>
    {
        SelectedGroup = selectedGroup;
        IsGroupsPopupOpen = false;
    });

    public ReactiveCommand<Unit, Unit> UnselectGroupCommand => ReactiveCommand.CreateFromTask(async _ =>
    {
        SelectedGroup = null;
    });

    public ReactiveCommand<ProfessionDto, Unit> SelectProfessionCommand => ReactiveCommand.CreateFromTask(async (ProfessionDto selectedProfession) =>
    {
        SelectedProfession = selectedProfession;
        IsProfessionsPopupOpen = false;
    });

    public ReactiveCommand<Unit, Unit> UnselectProfessionCommand => ReactiveCommand.CreateFromTask(async _ =>
    {
        SelectedProfession = null;
    });

    public ReactiveCommand<TagDto, Unit> SelectTagCommand => ReactiveCommand.CreateFromTask(async (TagDto selectedTag) =>
    {
        SelectedTag = selectedTag;
        IsTagsPopupOpen = false;
    });

    public ReactiveCommand<Unit, Unit> UnselectTagCommand => ReactiveCommand.CreateFromTask(async _ =>
    {
        SelectedTag = null;
    });

    /// <summary>
    /// Null or empty search text yields a copy of the full list. Otherwise it keeps names
    /// containing the text, ignoring case, so "ac" keeps "Acme". A new collection is assigned
    /// rather than edited in place, so the view sees the change through the Reactive property.
    /// </summary>
    Task RefreshSearchedGroups()
    {
        if (string.IsNullOrEmpty(SearchGroupText))
            SearchedGroups = new ObservableCollection<GroupDto>(_groups);
        else
        {
            IEnumerable<GroupDto> selectedGroups = _groups.Where(p => p.Name.Contains(SearchGroupText, StringComparison.OrdinalIgnoreCase));
            SearchedGroups = new ObservableCollection<GroupDto>(selectedGroups);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Same matching as RefreshSearchedGroups, applied to professions.
    /// </summary>
    Task RefreshSearchedProfessions()
    {
        if (string.IsNullOrEmpty(SearchProfessionText))
            SearchedProfessions = new ObservableCollection<ProfessionDto>(_professions);
        else
        {
            IEnumerable<ProfessionDto> selectedProfession = _professions.Where(p => p.Name.Contains(SearchProfessionText, StringComparison.OrdinalIgnoreCase));
            SearchedProfessions = new ObservableCollection<ProfessionDto>(selectedProfession);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Same matching as RefreshSearchedGroups, applied to tags.
    /// </summary>
    Task RefreshSearchedTags()
    {
        if (string.IsNullOrEmpty(SearchTagText))
            SearchedTags = new ObservableCollection<TagDto>(_tags);
        else
        {
            IEnumerable<TagDto> selectedTags = _tags.Where(p => p.Name.Contains(SearchTagText, StringComparison.OrdinalIgnoreCase));
            SearchedTags = new ObservableCollection<TagDto>(selectedTags);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Stores the given list itself and refreshes at once with the current search text, bypassing
    /// the throttle.
    /// </summary>
    public async Task SetGroups(List<GroupDto> groups)
    {
        _groups = groups;
        await RefreshSearchedGroups();
    }

    public async Task SetProfessions(List<ProfessionDto> professions)
    {
        _professions = professions;
        await RefreshSearchedProfessions();
    }

    public async Task SetTags(List<TagDto> tags)
    {
        _tags = tags;
        await RefreshSearchedTags();
    }
}
