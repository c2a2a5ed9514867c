/*
 * Shows users as a paged, sortable list and handles viewing, adding, editing, deleting and
 * password resets, each through a sliding panel or a modal dialog. Pages come from IUserAppService
 * through LoadUsersData, which the paging base calls through LoadPageAsync and which every command
 * calls again after a change, bracketed by Loaded(false) and Loaded(true). Opening a selected
 * user, editing and deleting share one lock. While any of the three runs, a new request from the
 * other two is dropped, not queued.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Modules.Settings.Views.Tabs;
using CytaVex.Modules.Settings.Views.Tabs.UserTabs;
using CytaVex.Users;
using CytaVex.Users.Dto;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.User;

public class UserTabViewModel : PagedListViewModelBase
{
    private readonly IUserAppService _userAppService;
    /// <summary>
    /// Capacity is one, and WaitAsync(0) only tries once without waiting. A second click while a
    /// panel or dialog is open returns at once instead of opening another.
    /// </summary>
    private readonly SemaphoreSlim _navigationLock = new SemaphoreSlim(1, 1);

    [Reactive]
    public ObservableCollection<UserDto>? UsersList { get; set; }

    [Reactive]
    public UserDto? SelectedUser { get; set; }

    /// <summary>True when the page holds a user; the empty message shows otherwise.</summary>
    public bool HasAnyResult => UsersList?.Count > 0;

    public UserTabViewModel(IUserAppService userAppService)
    {
        _userAppService = userAppService;
        UsersList = new ObservableCollection<UserDto>();
        
        // The handler sets SelectedUser back to null, so nulls are filtered out to keep that reset
        // from firing again. The 100 ms throttle acts only on the last selection in a burst.
        // ObserveOn moves the work to the UI thread because it opens UI and sets a reactive
        // property.
        this.WhenAnyValue(x => x.SelectedUser)
            .WhereNotNull()
            .Throttle(TimeSpan.FromMilliseconds(100))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(async _ =>
            {
                if (!await _navigationLock.WaitAsync(0)) return;
                try
                {
                    await SlidingContentService.Instance.OpenSlidingContentAsync(ApplicationServiceProvider.CreateInstance<UserViewModel>(SelectedUser)!);
                    // Clearing the selection lets the same user be picked again. Setting a
                    // [Reactive] property to an equal value raises no change, so the handler would
                    // not run.
                    SelectedUser = null;
                }
                finally
                {
                    _navigationLock.Release();
                }
            });

        Columns = DeclareColumns();
        BeginLoading();
    }

    /// <summary>
    /// Defines the columns for the list keyed "Users". The default sort is Username ascending, and
    /// Name is the only locked column.
    /// </summary>
    private static ListColumnSet DeclareColumns() => new(
        key: "Users",
        defaultSortKey: "Username",
        defaultSortDescending: false,
        columns:
        [
            new ColumnOption("Name", "Name", visible: true, locked: true),
            new ColumnOption("Role", "Role", visible: true),
            new ColumnOption("Username", "Username", visible: true, requiresExtend: true),
            new ColumnOption("Email", "Email", visible: true, requiresExtend: true),
            new ColumnOption("Created", "DateOfCreation", visible: true, requiresExtend: true),
        ]);

    protected override Task LoadPageAsync() => LoadUsersData();

    public async Task LoadUsersData()
    {
        // The request is built from the base's paging and sort state. For example, PageSize 20
        // with PageSkipCount 40 asks for 20 users after the first 40. With no CurrentSort, the
        // sort key is null and the order ascending.
        var result = await _userAppService.GetAllAsync(new PagedUserResultRequestDto
        {
            MaxResultCount = PageSize,
            SkipCount = PageSkipCount,
            Keyword = "",
            IsActive = null,
            SortKey = CurrentSort?.Key,
            SortDescending = CurrentSort?.IsDescending ?? false
        });
        // A null result leaves the shown list and the paging totals unchanged.
        if (result is null) return;
        UsersList = new ObservableCollection<UserDto>(result.Items);
        // HasAnyResult is computed from UsersList rather than stored. Its change must be raised by
        // hand after the collection is replaced.
        this.RaisePropertyChanged(nameof(HasAnyResult));
        UpdatePagingTotals(result.TotalCount, UsersList.Count);
    }
    
    /// <summary>
    /// Each read of this property builds a new command. A null result from the panel skips the
    /// reload.
    /// </summary>
    public ReactiveCommand<Unit, Unit> AddUserCommand => ReactiveCommand.CreateFromTask(async () =>
    {
        var result =  await SlidingContentService.Instance.OpenSlidingContentAsync(ApplicationServiceProvider.CreateInstance<UserAddEditViewModel>()!);
        if(result is null) return;
        Loaded(false);
        await LoadUsersData();
        Loaded(true);
    });
    
    public ReactiveCommand<UserDto, Unit> EditUserCommand => ReactiveCommand.CreateFromTask(async (UserDto userDto) =>
    {
        if (!await _navigationLock.WaitAsync(0)) return;
        try
        {
            // The user is fetched again by id, so the form gets the server's current data rather
            // than the list row.
            var user = await _userAppService.GetAsync(userDto.Id);
            var result = await SlidingContentService.Instance.OpenSlidingContentAsync(
                ApplicationServiceProvider.CreateInstance<UserAddEditViewModel>(user)!);
            // Returning here still releases the lock through the finally block.
            if (result is null) return;
            Loaded(false);
            await LoadUsersData();
            ServiceNotifications.Instance.UserDataUpdated();
            Loaded(true);
        }
        finally
        {
            _navigationLock.Release();
        }
    });

    
    public ReactiveCommand<UserDto, Unit> DeleteUserCommand => ReactiveCommand.CreateFromTask(
        async (UserDto userDto) =>
        {
            if (!await _navigationLock.WaitAsync(0)) return;
            try
            {
                // The delete only runs inside the confirmation callback. The lock stays held until
                // the dialog closes, so no other navigation can start meanwhile.
                var window = new ConfirmationWindow
                {
                    DataContext = new ConfirmationViewModel(async () =>
                    {
                        Loaded(false);
                        // A failed delete still ends the loading state; its error goes on to the
                        // app's handler.
                        try
                        {
                            await _userAppService.DeleteAsync(userDto.Id);
                            await LoadUsersData();
                        }
                        finally
                        {
                            Loaded(true);
                        }
                    },
                    LanguageLocalizer.Instance["AreYouSureYouWantToDelete"],
                    ConfirmationNature.Cancel,
                    null,
                    null,
                    LanguageLocalizer.Instance["AreYouSureYouWantToDeleteTheUser"])
                };
            
                // Without a classic desktop lifetime there is no main window to own the dialog.
                // The command then ends without asking or deleting.
                if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime) return;
            
                await window.ShowDialog<ConfirmationViewModel?>(lifetime.MainWindow!);
            }
            finally
            {
                _navigationLock.Release();
            }
        });

    
    /// <summary>
    /// Unlike edit and delete, this takes no lock. It reloads the list whenever the dialog closes,
    /// whatever the outcome.
    /// </summary>
    public ReactiveCommand<UserDto, Unit> ResetPasswordCommand => ReactiveCommand.CreateFromTask(async (UserDto userDto) =>
    {
        var window = new ResetPasswordDialogWindow()
        {
            DataContext = ApplicationServiceProvider.CreateInstance<ResetPasswordDialogWindowViewModel>(userDto)!
        };
        
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime)
            return;
    
        await window.ShowDialog<ResetPasswordDialogWindowViewModel?>(lifetime.MainWindow!);
        Loaded(false);
        await LoadUsersData();
        Loaded(true);
    });
}
