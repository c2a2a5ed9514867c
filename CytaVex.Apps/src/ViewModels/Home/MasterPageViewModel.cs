using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Avalonia.Platform;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Data;
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.Services.Realtime;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.Models;
using CytaVex.Apps.Startup;
using CytaVex.Apps.Services;
using CytaVex.Apps.ViewModels.Authorization;
using CytaVex.Apps.Views;
using CytaVex.Apps.Views.Home;
using CytaVex.Ai;
using CytaVex.Authorization;
using CytaVex.Authorization.Users;
using CytaVex.Company;
using CytaVex.Company.Services;
using CytaVex.Domain;
using CytaVex.Files;
using CytaVex.Infrastructure;
using CytaVex.Modularity;
using CytaVex.Formatting;
using CytaVex.Notifications;
using CytaVex.Realtime;
using CytaVex.Repositories.Authentication.Dto;
using CytaVex.Roles;
using CytaVex.Roles.Dto;
using CytaVex.Users;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using static CytaVex.Apps.MVVM.Services.Data.PicturesGalleryService;
using MenuItem = CytaVex.Apps.Models.MenuItem;

namespace CytaVex.Apps.ViewModels.Home;

public class MasterPageViewModel : ViewModelBase, IScreen
{
    private readonly IUserAppService _userAppService;
    private readonly IFilesService _filesService;
    private readonly ICompanyService _companyService;
    private readonly IRoleAppService _roleAppService;
    private readonly NotifyCollectionChangedEventHandler _favoritesChangedHandler;
    private readonly NotifyCollectionChangedEventHandler _recentsChangedHandler;
    private readonly EventHandler<IReadOnlyList<PresenceEntry>> _presenceChangedHandler;
    private readonly EventHandler _connectionChangedHandler;

    /// <summary>
    /// Switching the company is not a sidebar matter only: page services — the realtime
    /// session included — are either <c>InScope</c> or singletons already holding the old
    /// company, so every service must be switched alongside this ViewModel.
    /// </summary>
    private readonly ICompanyContextService _companyContextService;
    private readonly IDisposable _badgeSubscription;
    private readonly MenuBadgeTally _badges = new();

    /// <summary>
    /// The shell's realtime session, when this app has one — the cargo adds no realtime
    /// dependency of its own, so the bus travels through the provider, never a constructor.
    /// </summary>
    private IRealtimeBus? Realtime => RealtimeBusAccess.Current;
    private readonly EventHandler<bool> _isBusyWithTaskHandler;
    private readonly EventHandler _userDataUpdatedHandler;
    private readonly EventHandler<SlidingContent> _openSlidingContentHandler;
    private readonly EventHandler _closeSlidingContentHandler;
    private readonly OpenPicturesInFullScreenEventHandler _openPicturesInFullScreenHandler;
    private readonly EventHandler<Guid?> _companyChangedHandler;
    public int DashboardMenuIndex;
    private readonly Type? _settingsPageType;
    public static MenuItem? SelectedMenuItem;
    private DispatcherTimer? _bellTimer;
    private DateTime _lastBellRefreshUtc;
    private readonly List<Type> _pageVms;
    private readonly IReadOnlyDictionary<Type, Type> _pageAliases;
    private readonly Dictionary<string, MenuItem> _foldedCategorySelections = new();
    private bool _menuItemSetSilently;
    private int _currentPictureIndex;

    /// <summary>The bell of every app, proposed by its own modules.</summary>
    public ReactiveCommand<ShellNotificationRow, Unit> OpenNotificationCommand =>
        ReactiveCommand.CreateFromTask<ShellNotificationRow>(async row =>
        {
            var notification = row?.Notification;
            if (notification is null) return;
            IsNotificationPopupOpen = false;
            // The record first: a screen always knows more than the stored subject (paid
            // portion, title), and the notification embeds only a copy of the subject's name.
            if (notification.Entity is { } entity)
                try
                {
                    var entityUi = ApplicationServiceProvider.ResolveService<IEntityUi>();
                    if (entityUi.CanOpen(entity.EntityType))
                    {
                        await entityUi.OpenDetailAsync(entity, context: this);
                        return;
                    }
                }
                catch (Exception exception)
                {
                    AppLog.Warning(exception, "Opening {Entity} from the bell", entity.EntityType);
                    // Any failure while opening is reported as a subject that is no longer there,
                    // and the fallback page is not tried.
                    DisplayError(LanguageLocalizer.Instance["NotificationSubjectGone"], 4);
                    return;
                }

            // An aggregate notification stays a section of its own module's page.
            if (notification.PageViewModelType is { } page)
                if (MenuItems?.FirstOrDefault(menuItem =>
                        menuItem is { IsCategoryHeader: false } && menuItem.Type == page) is { } item)
                    MenuItem = item;
        });

    public RoutingState Router { get; }
    [Reactive] public bool IsDarkTheme { get; set; }

    [Reactive] public bool IsFreezeMainView { get; set; }
    [Reactive] public bool IsFreezeTopSlidingView { get; set; }

    [Reactive] public object? SlidingContentVm { get; set; }
    [Reactive] public bool IsCloseSettingsPopup { get; set; }
    [Reactive] public bool IsUserProfilePopupOpen { get; set; }

    [Reactive] public bool IsSlidingContentOpen { get; set; }
    [Reactive] public bool IsSlidingContentStretched { get; set; }
    [Reactive] public bool IsSliderCloseWithDoubleTabOfOutsideContent { get; set; }


    [Reactive] public object? SlidingTopContentVm { get; set; }
    [Reactive] public bool IsSlidingTopContentOpen { get; set; }
    [Reactive] public bool IsSlidingTopContentStretched { get; set; }
    [Reactive] public bool IsTopSliderCloseWithDoubleTabOfOutsideContent { get; set; }

    [Reactive] public ObservableCollection<MenuItem> MenuItems { get; set; }

    [Reactive] public bool IsBusyWithTask { get; set; }

    [Reactive] public MenuItem? MenuItem { get; set; }

    [Reactive] public string? UserName { get; set; }
    [Reactive] public string? FullName { get; set; }

    [Reactive] public bool IsNotification { get; set; }

    [Reactive] public bool IsNotificationPopupOpen { get; set; }

    [Reactive] public int UnreadCount { get; set; }

    /// <summary>Whether the bell holds anything to list — the popup body hangs on it.</summary>
    public bool HasAnyNotification => NotificationList?.Count > 0;

    /// <summary>One click clears one notification.</summary>
    public ReactiveCommand<ShellNotificationRow, Unit> MarkNotificationReadCommand =>
        ReactiveCommand.CreateFromTask<ShellNotificationRow>(async row =>
        {
            if (row is null || row.IsRead) return;
            await ApplicationServiceProvider.CreatePerCallService<IShellNotificationReadService>()
                .MarkReadAsync(row.Key);
            row.IsRead = true;
            // The unread count is recomputed from the list rather than decremented, so rows marked
            // elsewhere are counted correctly too.
            UnreadCount = NotificationList?.Count(candidate => candidate.IsUnread) ?? 0;
            IsNotification = UnreadCount > 0;
            // Reordering keeps the acknowledged — close by still — below the awaited ones.
            NotificationList = new ObservableCollection<ShellNotificationRow>(
                NotificationList!.OrderByDescending(candidate => candidate.IsUnread));
        });

    /// <summary>All at once, like marking an Outlook mailbox read.</summary>
    public ReactiveCommand<Unit, Unit> MarkAllNotificationsReadCommand => ReactiveCommand.CreateFromTask(async () =>
    {
        var list = NotificationList;
        if (list is not { Count: > 0 }) return;
        await ApplicationServiceProvider.CreatePerCallService<IShellNotificationReadService>()
            .MarkAllReadAsync(list.Select(row => row.Key).ToList());
        foreach (var row in list) row.IsRead = true;
        UnreadCount = 0;
        IsNotification = false;
        NotificationList = new ObservableCollection<ShellNotificationRow>(list);
    });

    [Reactive] public ObservableCollection<ShellNotificationRow>? NotificationList { get; set; }
    [Reactive] public Bitmap? UserImageSource { get; set; }

    [Reactive] public SearchViewModel SearchVm { get; set; }
    [Reactive] public CompanyViewModel CompanyVm { get; set; }

    [Reactive] public bool IsSidebarCollapsed { get; set; }

    /// <summary>Real window controls give the sidebar its own titlebar-height band.</summary>
    public SidebarWorkspaceStore Workspace => SidebarWorkspaceStore.Instance;

    [Reactive] public string SidebarSearchText { get; set; } = string.Empty;

    public bool IsSidebarSearching => !string.IsNullOrWhiteSpace(SidebarSearchText);

    /// <summary>What the sections currently show: the typed subset, kept in memory —
    /// a keystroke filters this, it never refills the full lists.</summary>
    public ObservableCollection<SidebarEntityItem> VisibleFavorites { get; } = new();

    public ObservableCollection<SidebarEntityItem> VisibleRecents { get; } = new();

    /// <summary>
    /// Headers are ignored. The result is empty only while searching, when no favorite, recent or
    /// page item matches.
    /// </summary>
    public bool IsSidebarSearchEmpty =>
        IsSidebarSearching
        && VisibleFavorites.Count == 0
        && VisibleRecents.Count == 0
        && MenuItems.All(item => item is { IsCategoryHeader: false, IsSearchMatch: false }
                                 || item is { IsCategoryHeader: true });

    public ReactiveCommand<Unit, Unit> ClearSidebarSearchCommand { get; }

    [Reactive] public bool IsFavoritesExpanded { get; set; }

    [Reactive] public bool IsRecentsExpanded { get; set; }

    public string SearchShortcutHint { get; } = OperatingSystem.IsMacOS() ? "⌘K" : "Ctrl+K";

    /// <summary>True when this app did take the AI cargo — the sidebar's assistant icon hangs
    /// on it, evaluated once: the gate library is all an app without AI ever resolves.</summary>
    public bool IsAiAssistantAvailable =>
        ApplicationServiceProvider.ResolveService<AiGate>().IsSurfaceVisible;

    public string AiAssistantHint =>
        LanguageLocalizer.Instance["AiAssistantTitle"]
        + (OperatingSystem.IsMacOS() ? "  ⌘J" : "  Ctrl+J");

    /// <summary>Who is on the screen this user is on, right now.</summary>
    public ObservableCollection<PresencePerson> PeopleOnThisPage { get; } = new();

    [Reactive] public bool HasOthersOnThisPage { get; set; }

    [Reactive] public string PresenceHint { get; set; } = string.Empty;

    /// <summary>The record behind the current screen, so a sync event can tell whether this
    /// screen must refetch.</summary>
    [Reactive] public EntityRef? CurrentEntity { get; set; }

    [Reactive] public EntityRef? SlidingEntity { get; set; }

    [Reactive] public EntityRef? SlidingTopEntity { get; set; }

    /// <summary>Shown when no live feed is connected — a screen reached over REST does not
    /// otherwise know the change it is looking at is already old.</summary>
    [Reactive] public string RealtimeOfflineHint { get; set; } = string.Empty;

    /// <summary>
    /// The hint appears only for a bus that has an endpoint and is disconnected. With no bus, or no
    /// endpoint, there is nothing to warn about.
    /// </summary>
    private void RefreshRealtimeIndicator()
    {
        var realtime = Realtime;
        RealtimeOfflineHint = realtime is { Endpoint: not null, IsConnected: false }
            ? LanguageLocalizer.Instance["RealtimeOfflineHint"]
            : string.Empty;
    }

    /// <summary>
    /// The presence list is rebuilt from scratch on every change. With no current screen it clears,
    /// and the hint follows.
    /// </summary>
    private void RefreshPresence()
    {
        // Entirely hollow without the realtime module: nothing is announced, nothing received.
        var screen = Realtime?.CurrentScreen;
        var others = screen is null ? Array.Empty<PresenceEntry>() : Realtime!.OthersOn(screen);
        PeopleOnThisPage.Clear();
        foreach (var person in others)
            PeopleOnThisPage.Add(new PresencePerson(person.UserName));
        HasOthersOnThisPage = PeopleOnThisPage.Count > 0;
        PresenceHint = HasOthersOnThisPage
            ? $"{LanguageLocalizer.Instance["AlsoOnThisPage"]} {string.Join(", ", PeopleOnThisPage.Select(p => p.Name))}"
            : string.Empty;
    }

    /// <summary>Opens the AI assistant page on its own tab.</summary>
    public async Task OpenAiAssistantAsync()
    {
        if (!IsAiAssistantAvailable) return;
        if (FindAiAssistantPage(AppBootstrapper.Modules.MenuContributions) is not { } page) return;
        await NavigateToPageAsync(page);
    }

    /// <summary>Finds the assistant page by its menu key — the key belongs to the AI
    /// module's page, everything else is ordinary navigation.</summary>
    public static Type? FindAiAssistantPage(IEnumerable<MenuContribution> contributions) =>
        contributions.FirstOrDefault(contribution => contribution.Text == "AiAssistantTitle")
            ?.PageViewModelType;

    public ReactiveCommand<Unit, Unit> SettingsCommand { get; }

    /// <summary>
    /// Signs the current user out and returns the shell to the login page — the sidebar's
    /// profile card hangs on it, without it the only sign-out was the Windows close button.
    /// </summary>
    public ReactiveCommand<Unit, Unit> LogoutCommand => ReactiveCommand.CreateFromTask(async _ =>
    {
        // Presence must not say "connected" while the session is gone: it is otherwise left
        // dangling under HttpClient's two-minute keepalive.
        if (RealtimeBusAccess.Current is { } realtime) await realtime.StopAsync();
        // The realtime connection is stopped before the shell is swapped, so presence never
        // outlives the session.
        await SelectionChanged(typeof(LoginPageViewModel));
        IsUserProfilePopupOpen = false;
    });

    public ReactiveCommand<Unit, Unit> UpdateCommand { get; }

    public ReactiveCommand<Unit, Unit> AboutCommand { get; }

    public ReactiveCommand<Unit, Unit> GuideCommand { get; }

    public ReactiveCommand<Unit, Unit> ToggleSidebarCommand { get; }

    public ReactiveCommand<SidebarEntityItem, Unit> OpenSidebarEntityCommand { get; }

    public ReactiveCommand<SidebarEntityItem, Unit> PinSidebarEntityCommand { get; } = ReactiveCommand.Create<SidebarEntityItem>(item =>
    {
        if (item.IsPage && item.PageType is { } pageType)
            SidebarWorkspaceStore.Instance.TogglePagePin(pageType, item.Name);
        else
            SidebarWorkspaceStore.Instance.TogglePin(item);
    });

    /// <summary>Pins a section of the menu itself — no record behind it to pick.</summary>
    public ReactiveCommand<MenuItem, Unit> PinPageCommand { get; } = ReactiveCommand.Create<MenuItem>(item =>
    {
        if (item?.Type is not { } type) return;
        // The tooltip's own name for the page — and its key, so a language switch re-renders it.
        SidebarWorkspaceStore.Instance.TogglePagePin(type.Name, LanguageLocalizer.Instance[item.Text ?? type.Name]);
    });

    public ReactiveCommand<SidebarEntityItem, Unit> MoveFavoriteUpCommand { get; } =
        ReactiveCommand.Create<SidebarEntityItem>(item =>
            SidebarWorkspaceStore.Instance.MoveFavorite(item, -1));

    public ReactiveCommand<SidebarEntityItem, Unit> MoveFavoriteDownCommand { get; } =
        ReactiveCommand.Create<SidebarEntityItem>(item =>
            SidebarWorkspaceStore.Instance.MoveFavorite(item, 1));

    public ReactiveCommand<SidebarEntityItem, Unit> RemoveRecentCommand { get; } = ReactiveCommand.Create<SidebarEntityItem>(item =>
        SidebarWorkspaceStore.Instance.RemoveRecent(item));

    public ReactiveCommand<Unit, Unit> ClearRecentsCommand { get; } = ReactiveCommand.Create(() =>
        SidebarWorkspaceStore.Instance.ClearRecents());

    public ReactiveCommand<Unit, Unit> ToggleFavoritesSectionCommand { get; }

    public ReactiveCommand<Unit, Unit> ToggleRecentsSectionCommand { get; }


    public MasterPageViewModel(IUserAppService userAppService, IFilesService filesService
    , ICompanyService companyService
        , IRoleAppService roleAppService
        , ICompanyContextService companyContextService)
    {
        _userAppService = userAppService;
        _filesService = filesService;
        _companyService = companyService;
        _roleAppService = roleAppService;
        _companyContextService = companyContextService;
        // Cargo pages navigate without knowing this class: they post the conventional request
        // and the current shell fulfils it.
        PageNavigationService.Instance.Attach(NavigateToPageAsync);
        IsDarkTheme = ThemeService.Instance.CurrentTheme.IsDark;
        ThemeService.Instance.ThemeChanged += (_, theme) => IsDarkTheme = theme.IsDark;
        Router = new RoutingState();
        SearchVm = new SearchViewModel(this);
        CompanyVm = (CompanyViewModel)ApplicationServiceProvider.CreateInstance(typeof(CompanyViewModel))!;

        SettingsCommand = ReactiveCommand.CreateFromTask(OpenSettings);
        UpdateCommand = ReactiveCommand.CreateFromTask(CheckUpdates);
        AboutCommand = ReactiveCommand.CreateFromTask(OpenAboutWindow);
        GuideCommand = ReactiveCommand.Create(OpenGuide);

        IsSidebarCollapsed = AppSettingsManager.Instance.Settings.SidebarCollapsed;
        ToggleSidebarCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            IsSidebarCollapsed = !IsSidebarCollapsed;
            AppSettingsManager.Instance.Settings.SidebarCollapsed = IsSidebarCollapsed;
            await AppSettingsManager.Instance.SaveSettings();
        });

        OpenSidebarEntityCommand = ReactiveCommand.CreateFromTask<SidebarEntityItem>(OpenSidebarEntity);

        ClearSidebarSearchCommand = ReactiveCommand.Create(() => { SidebarSearchText = string.Empty; });
        // WhenAnyValue fires at once with the initial text. At that moment MenuItems is still
        // unset, so ApplySidebarSearch returns early, and it runs again after the menu is built.
        this.WhenAnyValue(x => x.SidebarSearchText).Subscribe(_ => ApplySidebarSearch());
        // The store may change off the UI thread (a list's throttled row selection opens a record);
        // the sections it shows are refilled on the UI thread.
        _favoritesChangedHandler = (_, _) => Dispatcher.UIThread.Invoke(ApplySidebarSearch);
        _recentsChangedHandler = (_, _) => Dispatcher.UIThread.Invoke(ApplySidebarSearch);
        SidebarWorkspaceStore.Instance.Favorites.CollectionChanged += _favoritesChangedHandler;
        SidebarWorkspaceStore.Instance.Recents.CollectionChanged += _recentsChangedHandler;

        // Presence and connection handlers are attached only when a bus exists at construction.
        // Otherwise both fields stay null, and Deactivate checks for that.
        if (Realtime is { } realtimeBus)
        {
            // The hub raises presence on its connection's thread; the bound list is rebuilt on the UI thread.
            _presenceChangedHandler = (_, _) => Dispatcher.UIThread.Post(RefreshPresence);
            realtimeBus.PresenceChanged += _presenceChangedHandler;
            _connectionChangedHandler = (_, _) => RefreshRealtimeIndicator();
            realtimeBus.ConnectionChanged += _connectionChangedHandler;
            RefreshRealtimeIndicator();
        }

        IsFavoritesExpanded = !AppSettingsManager.Instance.Settings.SidebarFavoritesCollapsed;
        IsRecentsExpanded = !AppSettingsManager.Instance.Settings.SidebarRecentsCollapsed;
        ToggleFavoritesSectionCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            IsFavoritesExpanded = !IsFavoritesExpanded;
            AppSettingsManager.Instance.Settings.SidebarFavoritesCollapsed = !IsFavoritesExpanded;
            await AppSettingsManager.Instance.SaveSettings();
        });
        ToggleRecentsSectionCommand = ReactiveCommand.CreateFromTask(async () =>
        {
            IsRecentsExpanded = !IsRecentsExpanded;
            AppSettingsManager.Instance.Settings.SidebarRecentsCollapsed = !IsRecentsExpanded;
            await AppSettingsManager.Instance.SaveSettings();
        });

        // The event bus may publish off the UI thread, so the tally and the badge update are
        // posted to the dispatcher.
        _badgeSubscription = ApplicationServiceProvider.ResolveService<IModuleEventBus>()
            .Subscribe<MenuBadgeChangedEvent>(evt => Dispatcher.UIThread.Post(() =>
            {
                var count = _badges.Record(evt);
                if (MenuItems?.FirstOrDefault(menuItem => menuItem?.Type == evt.PageViewModelType)
                    is { } item)
                    item.BadgeCount = count;
                // The bell follows the same event: a task event from anywhere lands
                // here, at most one refresh every 30 seconds.
                if (DateTime.UtcNow - _lastBellRefreshUtc > TimeSpan.FromSeconds(30))
                    _ = LoadNotificationList();
            }));

        var menuItemsCast = new List<MenuContribution>
            {
                // The home page has no module of its own, so it is contributed here like any other.
                new()
                {
                    PageViewModelType = typeof(DashboardViewModel), Text = "Home",
                    IconResourceKey = "HomeIcon", Order = 0,
                },
            }
            .Concat(AppBootstrapper.Modules.MenuContributions)
            .OrderBy(contribution => contribution.Order).ToList();

        // Settings closes the sidebar, so it lives in the account popup rather than the list.
        _settingsPageType = menuItemsCast.FirstOrDefault(contribution => contribution.Text == "Settings")
            ?.PageViewModelType;
        menuItemsCast = menuItemsCast.Where(contribution => contribution.Text != "Settings").ToList();


        MenuItems = [];

        // The permissions come from the startup download, not GetAuthenticationData: that
        // provider returns the live payload and clears its store again as it reads it, so
        // calling it here emptied ApplicationLocalDataProvider.Permissions before navigation
        // could use it — every permission-gated menu item was hidden until logout/login.
        var allowedPermissionNames = ApplicationLocalDataProvider.Permissions
            .Select(p => p.Name).ToList();

        // Only the admin screens are counseled by role: every other page is visible
        // to the profile — item-level granularity remains in what each page receives.
        var userMenuItems = menuItemsCast
            .Where(contribution => contribution.RequiredPermission is null
                                   || allowedPermissionNames.Contains(contribution.RequiredPermission))
            .ToList();

        // Categories keep their first appearance; the items keep their relative order inside them.
        var categoryOrder = userMenuItems.GroupBy(contribution => contribution.Category ?? "")
            .ToDictionary(group => group.Key, group => group.Min(contribution => contribution.Order));

        // Despite the local name, this is the saved set of collapsed category names. Both the
        // header's IsExpanded and the item's IsVisibleInSidebar are negations of membership in it.
        var shownCategories = AppSettingsManager.Instance.Settings.SidebarCollapsedCategories
                              ?? [];

        string? shownCategory = null;
        foreach (var contribution in userMenuItems
                     .OrderBy(contribution => categoryOrder[contribution.Category ?? ""])
                     .ThenBy(contribution => contribution.Category ?? "", StringComparer.Ordinal)
                     .ThenBy(contribution => contribution.Order))
        {
            // A header is emitted whenever the category differs from the previous item's. Since
            // the sort keeps each category contiguous, every category gets exactly one header.
            if (contribution.Category is not null && contribution.Category != shownCategory)
                MenuItems.Add(new MenuItem
                {
                    IsCategoryHeader = true, Text = contribution.Category, Category = contribution.Category,
                    IsExpanded = !shownCategories.Contains(contribution.Category),
                }.WatchWhatIsShown());

            shownCategory = contribution.Category;
            MenuItems.Add(new MenuItem
            {
                Type = contribution.PageViewModelType, Text = contribution.Text, Category = contribution.Category,
                IsVisibleInSidebar = contribution.Category is null || !shownCategories.Contains(contribution.Category),
                Icon = contribution.IconResourceKey is { } key
                    ? Application.Current?.FindResource(key) as Geometry : null,
                IsSelected = contribution.PageViewModelType == (typeof(DashboardViewModel)),
                HasRedHoverBackground = contribution.HasRedHoverBackground,
            }.WatchWhatIsShown());
        }

        ApplySidebarSearch();

        // The pages of the user menu, to tell a listed page from one the menu does not carry.
        _pageVms = MenuItems.Where(m => !m.IsCategoryHeader).Select(m => m.Type).ToList();

        // VMs the menu does not list, mapped to the item the user stays on.
        _pageAliases = AppBootstrapper.Modules.PageAliases;

        // Ctrl/Cmd+1..9 jump to the Nth visible page.
        var navigableItems = MenuItems.Where(item => !item.IsCategoryHeader).ToList();
        // Only the first nine pages get a hint, which matches Ctrl/Cmd+1 through 9.
        // NavigateToMenuNumber counts the pages the same way, headers excluded, including items
        // hidden inside folded categories.
        for (var index = 0; index < Math.Min(navigableItems.Count, 9); index++)
            navigableItems[index].ShortcutHint = OperatingSystem.IsMacOS() ? $"⌘{index + 1}" : $"Ctrl+{index + 1}";

        // A launch can name its start page, matched by the page's own type name; a miss is
        // reported, since an entry that exists for one company and not another fails silently
        // otherwise.
        var startupPage = Environment.GetEnvironmentVariable("CYTAVEX_STARTUP_PAGE");
        if (!string.IsNullOrWhiteSpace(startupPage))
        {
            // Matching is by the view model's type name, ignoring case. A match replaces the
            // dashboard's default selection, so exactly one item ends up selected before MenuItem
            // is read below.
            var entry = MenuItems.FirstOrDefault(m => m is { IsCategoryHeader: false }
                                                     && string.Equals(m.Type.Name, startupPage,
                                                         StringComparison.OrdinalIgnoreCase));
            if (entry is not null)
            {
                foreach (var selected in MenuItems.Where(m => m is { IsSelected: true }))
                    selected.IsSelected = false;
                entry.IsSelected = true;
            }
            else
                AppLog.Warning("CYTAVEX_STARTUP_PAGE={Page} matched no menu entry. Available: {Available}. An entry guarded by a permission the database does not carry is not in this list.",
                    startupPage, string.Join(", ", MenuItems.Where(m => m is { IsCategoryHeader: false })
                        .Select(m => m.Type.Name)));
        }

        MenuItem = MenuItems.FirstOrDefault(x => x.IsSelected);

        // This handles every change of selection, whether the user clicks or the code assigns it.
        // A silent assignment is absorbed once and its flag resets, so the next real change
        // navigates as usual.
        this.WhenAnyValue(x => x.MenuItem).WhereNotNull().Subscribe(async _ =>
        {
            // Expanding the category this page lives in must not bounce the selection away.
            if (_menuItemSetSilently)
            {
                _menuItemSetSilently = false;
                return;
            }

            // A header has no page of its own. Selection snaps back to the page item that is
            // already selected, and that snap-back is marked silent so it does not navigate again.
            // When no item is selected, MenuItem becomes null, which WhereNotNull filters out.
            if (MenuItem.IsCategoryHeader)
            {
                // Clicking a folded category's header re-expands it, but the page that keeps
                // showing stays what it was — the category holds no page of its own to go to.
                var current = MenuItems.FirstOrDefault(m => m is { IsCategoryHeader: false, IsSelected: true });
                _menuItemSetSilently = current is not null;
                MenuItem = current;
                return;
            }

            var currentVm = Router.GetCurrentViewModel();

            // Navigates only when the router is not already on this type. A selection that the
            // router drove itself, through ChangeMenuItemSelection, therefore does not loop back
            // into navigation.
            if (currentVm is null || currentVm.GetType() != MenuItem.Type) await SelectionChanged(MenuItem.Type);
        });

        this.WhenAnyValue(x => x.IsSlidingContentOpen).Subscribe(_ =>
            IsFreezeMainView = IsSlidingContentOpen);

        this.WhenAnyValue(x => x.IsSlidingTopContentOpen).Subscribe(_ =>
            IsFreezeTopSlidingView = IsSlidingTopContentOpen);

        this.WhenAnyValue(x => x.SlidingContentVm).Subscribe(_ => IsSlidingContentOpen = SlidingContentVm != null);
        this.WhenAnyValue(x => x.SlidingTopContentVm).Subscribe(_ => IsSlidingTopContentOpen = SlidingTopContentVm != null);
        this.WhenAnyValue(x => x.SlidingContentVm).Subscribe(content =>
            SlidingEntity = (content as IEntityPage)?.EntityRef);
        this.WhenAnyValue(x => x.SlidingTopContentVm).Subscribe(content =>
            SlidingTopEntity = (content as IEntityPage)?.EntityRef);

        // Keeps the sidebar, the presence announcement and the current entity in step with
        // whatever the router is showing, however the page was reached.
        Router.CurrentViewModel.WhereNotNull().Subscribe(vM =>
        {
            // A page announces the aggregate it displays; reaching it is this machine working.
            if (vM is IEntityPage recorded)
            {
                RecordOpened(recorded);
                AiOpenScreen.Instance.Announce(recorded.EntityRef.EntityType, recorded.EntityRef.Id);
            }

            CurrentEntity = (vM as IEntityPage)?.EntityRef;

            var vmType = vM.GetType();

            // Presence: where this user is, derived from the screen they are on —
            // the display name itself arrives with the connection, once per company.
            if (vM is not LoginPageViewModel)
            {
                if (Realtime is { } realtimeForPresence)
                    // The entity this screen displays, when it displays one: it is what decides
                    // whether a change made elsewhere concerns this screen, without the screens
                    // reading their own record at random moments.
                    realtimeForPresence.SetScreenAsync(ScreenKey.For(
                        vmType.Name,
                        (vM as IEntityPage)?.EntityRef.EntityType,
                        (vM as IEntityPage)?.EntityRef.Id));
            }
            else
                Realtime?.SetScreenAsync(null);

            RefreshPresence();

            var isVmWithoutMenuItem = false;
            var silentMenuItemSelection = false;

            // When a listed page is reached without a click, for example from a cargo page or a
            // shortcut, the menu item is set so it matches. The item is only re-selected when it
            // differs from the current one.
            if (_pageVms.Contains(vmType))
            {
                isVmWithoutMenuItem = MenuItem?.Type != vmType;
            }
            else
            {
                // A page the menu does not list stays on the item the user is on — never the
                // dashboard: the AI assistant is one page with two entry points, and the
                // assistant's tool launching master data must not reset a chat in progress.
                // A cargo contributes an alias when it owns a VM nobody selected.
                isVmWithoutMenuItem = true;
                silentMenuItemSelection = true;
                // An unlisted view model that has an alias lights up its alias's item silently, so
                // the router is not sent back to that item's own page.
                if (_pageAliases.TryGetValue(vmType, out var aliased))
                    vmType = aliased;
                else
                {
                    // With no alias and no listed item to highlight, the selection is cleared. The
                    // early return also skips the index lookup, which would return -1.
                    ClearMenuItemSelection();
                    return;
                }
            }


            // This is an index into MenuItems, headers included. ChangeMenuItemSelection ignores
            // -1 and anything past the end.
            var index = new List<MenuItem?>(MenuItems).FindIndex(m => m?.Type == vmType);

            ChangeMenuItemSelection(index, isVmWithoutMenuItem, silentMenuItemSelection);
        });

        _isBusyWithTaskHandler = (_, isBusy) => Dispatcher.UIThread.InvokeAsync(() => IsBusyWithTask = isBusy);
        ServiceNotifications.Instance.IsBusyWithTaskEvent += _isBusyWithTaskHandler;

        _openSlidingContentHandler = (_, slidingContent) =>
        {
            // Editing or creating a linked record from this panel announces which machine the
            // user works in: creating a customer from here must say so too.
            if (slidingContent.ContentVm is IEntityPage openedPage)
            {
                RecordOpened(openedPage);
                AiOpenScreen.Instance.Announce(openedPage.EntityRef.EntityType, openedPage.EntityRef.Id);
                _ = Realtime?.SetScreenAsync(ScreenKey.For(slidingContent.ContentVm!.GetType().Name,
                    openedPage.EntityRef.EntityType, openedPage.EntityRef.Id));
                RefreshPresence();
            }

            AppLog.Information("Panneau demandé: {Panel} (bas ouvert: {Bottom}, haut ouvert: {Top})",
                slidingContent.ContentVm?.GetType().Name ?? "null", IsSlidingContentOpen, IsSlidingTopContentOpen);

            // This guard limits the stack to two levels. A third request is logged and dropped,
            // and neither slot is touched.
            if (IsSlidingContentOpen && IsSlidingTopContentOpen)
            {
                // Trois niveaux: PanelHost ne garde que deux arbres visuels (bas, haut). Sans
                // ce plafond, la demande écrasait le panneau déjà ouvert et CloseSlidingContent
                // ne refermait plus que "l'autre" — le panneau du dessous devenait inaccessible
                // alors que son entrée du menu restait cliquable.
                AppLog.Warning("Panneau {Panel} ignoré: les deux emplacements sont déjà occupés",
                    slidingContent.ContentVm?.GetType().Name ?? "null");
                return;
            }

            // The bottom slot fills first, and the top slot only when the bottom is already taken.
            // Together with the guard above, the top can never be open while the bottom is closed.
            if (!IsSlidingContentOpen && !IsSlidingTopContentOpen)
            {
                SlidingContentVm = slidingContent.ContentVm;
                IsSlidingContentOpen = true;
                IsSlidingContentStretched = slidingContent.IsHorizontallyStretched;
                IsSliderCloseWithDoubleTabOfOutsideContent = slidingContent.IsCloseWithDoubleTabOfOutsideContent;
            }
            else if (IsSlidingContentOpen && !IsSlidingTopContentOpen)
            {
                SlidingTopContentVm = slidingContent.ContentVm;
                IsSlidingTopContentOpen = true;
                IsSlidingTopContentStretched = slidingContent.IsHorizontallyStretched;
                IsTopSliderCloseWithDoubleTabOfOutsideContent = slidingContent.IsCloseWithDoubleTabOfOutsideContent;
            }
        };
        SlidingContentService.Instance.OpenSlidingContentEvent += _openSlidingContentHandler;

        // Closing happens in two phases. The open flag drops at once, which slides the panel out.
        // The view model is cleared 750 ms later, so the content does not vanish in the middle of
        // the animation.
        _closeSlidingContentHandler = (_, _) =>
        {
            // Ferme et libère le panneau du dessus (le second emplacement est prioritaire),
            // sinon le panneau du dessous.
            if (IsSlidingTopContentOpen)
            {
                IsSlidingTopContentOpen = false;
                Task.Run(async () =>
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(750));
                    // The flag is read again after the delay. If a new panel opened in this slot
                    // during those 750 ms, its content must not be wiped.
                    if (IsSlidingTopContentOpen) return;
                    await Dispatcher.UIThread.InvokeAsync(() => SlidingTopContentVm = null);
                });
                return;
            }

            if (IsSlidingContentOpen)
            {
                IsSlidingContentOpen = false;
                Task.Run(async () =>
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(750));
                    if (IsSlidingContentOpen) return;
                    await Dispatcher.UIThread.InvokeAsync(() => SlidingContentVm = null);
                });
            }
        };
        SlidingContentService.Instance.CloseSlidingContentEvent += _closeSlidingContentHandler;

        _userDataUpdatedHandler = async (_, _) =>
        {
            try
            {
                await LoadUserDetails();
            }
            catch (Exception exception)
            {
                AppLog.Error(exception, "Reloading the user details");
            }
        };
        ServiceNotifications.Instance.UserDataUpdatedEvent += _userDataUpdatedHandler;


        // The picture list is taken by reference from the gallery service. The index is used as
        // given, so it must fall within the list.
        _openPicturesInFullScreenHandler = (_, picturesToView, index, deletePictureCommand) =>
        {
            _picturesToView = picturesToView;
            _currentPictureIndex = index;
            IsPictureZoomed = false;
            FullScreenImage = _picturesToView[_currentPictureIndex];
            IsThereBackwardPicture = _currentPictureIndex > 0;
            IsThereForwardPicture = _currentPictureIndex < _picturesToView.Count - 1;
            IsOpenPictureViewer = true;
            IsDeletePictureIconVisible = deletePictureCommand is not null;

            // La suppression est offerte depuis le visualiseur, sur la photo affichée — plus
            // seulement en grille, où l'agent jugeait déjà la photo de la lightbox.
            if (IsDeletePictureIconVisible)
                DeletePictureCommand = deletePictureCommand;

            return Task.CompletedTask;
        };
        PicturesGalleryService.Instance.OnOpenPicturesInFullScreenEvent += _openPicturesInFullScreenHandler;

        // This handler is async void, so every step sits inside the try. The dashboard is shown
        // first so that no company-bound screen stays open while the session, the role and the
        // permissions are swapped.
        _companyChangedHandler = async (_, currentCompanyId) =>
        {
            try
            {
                MenuItem = MenuItems[DashboardMenuIndex];
                await SelectionChanged(typeof(DashboardViewModel));

                // A null company only resets to the dashboard. There is nothing to reconnect or
                // reauthorise for it.
                if (!currentCompanyId.HasValue) return;

                var userId = ApplicationLocalDataProvider.LoginResult.User.Id;

                // The session is recreated, not moved: a transport authorises once at its
                // handshake, and the company only ever changes through this path.
                if (Realtime is not null)
                    await Realtime.StartAsync(userId,
                        ApplicationLocalDataProvider.LoginResult.User.Name
                        ?? ApplicationLocalDataProvider.LoginResult.User.UserName
                        ?? string.Empty,
                        currentCompanyId.Value);

                var companyUser =
                    await _companyService.GetCompanyUsersByCompanyIdAndUserId(currentCompanyId.Value,
                        userId);

                // A company user without a role keeps the previous role and permissions. Those are
                // replaced only when a role is found.
                if (companyUser.RoleId.HasValue)
                {
                    var role = await _roleAppService.GetAsync((int)companyUser.RoleId.Value);
                    if (role is null) throw new Exception("Role not found for the user in the company.");
                    ApplicationLocalDataProvider.CurrentUserRole = role;
                    ApplicationLocalDataProvider.Permissions = await _userAppService.GetPermissionsByRoleId(
                        new GetUserPermissionsInputDto
                        {
                            UserId = userId,
                            RoleId = role.Id
                        });
                }
            }
            catch (Exception exception)
            {
                // Async void: an uncaught exception would kill the process (see ServiceNotifications).
                await Dispatcher.UIThread.InvokeAsync(() => ShowErrorAlert(exception.Message));
            }
        };
        _companyContextService.CompanyChanged += _companyChangedHandler;

        LoadUserData();
    }

    /// <summary>
    /// Mirrors every subscription made in the constructor. The realtime handlers are non-null only
    /// when a bus existed at construction, and the code assumes that bus is still current here.
    /// </summary>
    public void Deactivate()
    {
        ServiceNotifications.Instance.IsBusyWithTaskEvent -= _isBusyWithTaskHandler;
        ServiceNotifications.Instance.UserDataUpdatedEvent -= _userDataUpdatedHandler;
        SlidingContentService.Instance.OpenSlidingContentEvent -= _openSlidingContentHandler;
        SlidingContentService.Instance.CloseSlidingContentEvent -= _closeSlidingContentHandler;
        PicturesGalleryService.Instance.OnOpenPicturesInFullScreenEvent -= _openPicturesInFullScreenHandler;
        PicturesGalleryService.Instance.IsThereFullScreenView = false;
        _companyContextService.CompanyChanged -= _companyChangedHandler;
        SidebarWorkspaceStore.Instance.Favorites.CollectionChanged -= _favoritesChangedHandler;
        SidebarWorkspaceStore.Instance.Recents.CollectionChanged -= _recentsChangedHandler;
        _badgeSubscription.Dispose();
        if (_presenceChangedHandler is not null) Realtime!.PresenceChanged -= _presenceChangedHandler;
        if (_connectionChangedHandler is not null) Realtime!.ConnectionChanged -= _connectionChangedHandler;

        CompanyVm.Deactivate();
    }

    /// <summary>
    /// Shows an error over the shell's main window; without a desktop lifetime nothing is shown.
    /// </summary>
    private static async Task ShowErrorAlert(string message)
    {
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime)
            return;
        var alert = new AlertWindow { DataContext = new AlertWindowViewModel(message) };

        await alert.ShowDialog(((IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!).MainWindow);
    }

    private async Task LoadUserData()
    {
        await LoadUserDetails();
        _ = LoadNotificationList();
        StartBellRefresh();
    }

    private void StartBellRefresh()
    {
        if (_bellTimer is not null) return;
        _bellTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(3) };
        _bellTimer.Tick += (_, _) => _ = LoadNotificationList();
        _bellTimer.Start();
    }

    private async Task LoadUserDetails()
    {
        var user = ApplicationLocalDataProvider.LoginResult.User;

        // A service of its own scope: the window's long-lived context would hand back the user it
        // already tracks, not the one just saved.
        var userDto = await ApplicationServiceProvider.CreatePerCallService<IUserAppService>().GetAsync(user.Id);

        FullName = userDto.FullName;
        UserName = userDto.UserName;

        try
        {
            if (userDto.ProfilePictureId is null)
            {
                UserImageSource = new Bitmap(AssetLoader.Open(
                    new Uri("avares://CytaVex.Apps.MVVM/Assets/default_profile_avatar.png")));
                return;
            }

            var file = await _filesService.GetFile(userDto.ProfilePictureId.Value);
            UserImageSource = file != null
                ? new Bitmap(StreamBytesConvert.ToStream(file.Content))
                : new Bitmap(AssetLoader.Open(new Uri("avares://CytaVex.Apps.MVVM/Assets/default_profile_avatar.png")));
        }
        catch (Exception)
        {
            UserImageSource = new Bitmap(AssetLoader.Open(
                new Uri("avares://CytaVex.Apps.MVVM/Assets/default_profile_avatar.png")));
        }
    }

    /// <summary>
    /// Gathers every module's notifications inside one DI scope and marks the ones already
    /// acknowledged. Unread rows come first. OrderByDescending is stable, so each group keeps the
    /// providers' order.
    /// </summary>
    private async Task LoadNotificationList()
    {
        // The stamp is set before any await, so events that arrive while this call is still
        // loading do not start a second reload.
        _lastBellRefreshUtc = DateTime.UtcNow;
        var rows = new List<ShellNotificationRow>();
        using var scope = ApplicationServiceProvider.CreateScope();
        foreach (var provider in scope.ServiceProvider.GetServices<IShellNotificationProvider>())
        {
            var providerName = provider.GetType().Name;
            try
            {
                foreach (var notification in await provider.GetNotificationsAsync())
                    rows.Add(new ShellNotificationRow
                    {
                        Notification = notification,
                        Key = ShellNotificationRow.KeyOf(providerName, notification),
                        WhenText = WhenTextOf(notification.At),
                    });
            }
            catch (Exception exception)
            {
                // One provider failing must not empty the other modules' notifications.
                AppLog.Error(exception, "Notification provider {Provider} failed", providerName);
            }
        }

        // What has been acknowledged is remembered, not erased: the permanent ones —
        // missing documents, due rules, held cheques — come back on every poll, and an agent
        // who took note of them should not have them wipe out prochain notice.
        try
        {
            var read =
                await scope.ServiceProvider.GetRequiredService<IShellNotificationReadService>()
                    .GetReadAsync(rows.Select(row => row.Key).ToList());
            // When the read-state lookup fails, every row stays at its default read state and the
            // list is still published.
            foreach (var row in rows) row.IsRead = read.Contains(row.Key);
        }
        catch (Exception exception)
        {
            AppLog.Error(exception, "Reading the acknowledged notifications");
        }

        NotificationList = new ObservableCollection<ShellNotificationRow>(
            rows.OrderByDescending(row => row.IsUnread));
        UnreadCount = rows.Count(row => row.IsUnread);
        IsNotification = UnreadCount > 0;
        // HasAnyNotification is computed from NotificationList and has no notification of its own,
        // so it is raised here by hand. The mark-read commands replace the list without raising
        // it, which is fine because they never change its count.
        this.RaisePropertyChanged(nameof(HasAnyNotification));
    }

    /// <summary>Today's notices by their hour, yesterday's and older by their date.</summary>
    private static string WhenTextOf(DateTime? at)
    {
        if (at is not { } happenedAt) return string.Empty;
        var language = LanguageLocalizer.Instance;
        // Whole days between the dates, ignoring the time. Yesterday at 23:59 seen at 00:01 is 1,
        // so it shows "yesterday". A date in the future gives a negative value and falls to the
        // short date.
        return (int)(DateTime.Today - happenedAt.Date).TotalDays switch
        {
            0 => string.Format(language["NotificationToday"], happenedAt.ToString("HH:mm", language.Culture)),
            1 => language["NotificationYesterday"],
            _ => FrenchTypography.ShortDate(happenedAt),
        };
    }

    /// <summary>
    /// Navigates to a page: reports the SQL load of the screen being left, closes the sliding
    /// panels, and for the login page swaps the shell for the initial window.
    /// </summary>
    private async Task SelectionChanged(Type type)
    {
        var (screen, queries, sqlMs) = ScreenQueryTally.Drain(type.Name);
        if (queries > 0)
            AppLog.Information("Screen {Screen}: {Queries} SQL queries, {SqlMs} ms total SQL time",
                screen, queries, sqlMs);

        CloseAllSlidingContent();

        var viewModel = type == typeof(LoginPageViewModel)
            ? new InitialWindowViewModel(true)
            : ApplicationServiceProvider.CreateInstance(type, this);

        if (viewModel is not InitialWindowViewModel)
        {
            await Router.Navigate.Execute((viewModel as IRoutableViewModel)!);
            return;
        }

        // The session identity is cleared before the initial window is built, so nothing created
        // afterwards can see the old user.
        AppSession.TenantId = null;
        AppSession.UserId = null;
        AppSession.CurrentUser = null;
        var initialWindow = new InitialWindow { DataContext = viewModel };
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
            return;

        var previousWindow = desktop.MainWindow;
        // The new window becomes MainWindow and is shown before the old one closes. With the flag
        // lowered, closing the old master page does not exit the application.
        desktop.MainWindow = initialWindow;
        desktop.MainWindow.Show();
        // Unhooks this view model from every singleton service so the discarded shell stops
        // receiving events.
        Deactivate();
        if (previousWindow is MasterPage masterPage)
            masterPage.IsAppExitOnClose = false;
        previousWindow?.Close();
    }

    public event EventHandler? UnFocusSearchTextBoxEvent;

    /// <summary>Navigation helper for cargo pages.</summary>
    public Task NavigateToPageAsync(Type pageViewModelType) => SelectionChanged(pageViewModelType);

    /// <summary>
    /// Collapse/expand an accordion, for the shell's folding control and for the
    /// headers themselves. Collapsing it must not change the page shown: when it hides the
    /// selected page, the dashboard takes its place and the hidden item keeps aside as the
    /// one to restore — re-expanding reselects it, so a swipe folds the sidebar out of the way
    /// without ever moving the user anywhere.
    /// </summary>
    public ReactiveCommand<MenuItem, Unit> ToggleCategoryCommand =>
        ReactiveCommand.Create<MenuItem>(header =>
        {
            if (header.IsCategoryHeader) ToggleCategory(header);
        });

    /// <summary>
    /// Filters the menu, the favorites and the recents by what is typed in the search field.
    /// The favorites and recents are filtered against their full in-memory lists;
    /// nothing is refetched. While a search is running, the menu sections carry their matches
    /// in place of their whole contents.
    /// </summary>
    private void ApplySidebarSearch()
    {
        if (MenuItems is null) return;

        var searchText = SidebarSearchText;
        var isSearching = IsSidebarSearching;

        foreach (var item in MenuItems.Where(item => item is { IsCategoryHeader: false }))
        {
            item.IsSearching = isSearching;
            item.IsSearchMatch = !isSearching
                                 || SearchText.Matches(LanguageLocalizer.Instance[item.Text ?? string.Empty],
                                     searchText);
        }

        // A category matches on any of its matched items.
        foreach (var header in MenuItems.Where(item => item is { IsCategoryHeader: true }))
        {
            header.IsSearching = isSearching;
            header.IsSearchMatch = !isSearching
                                   || MenuItems.Any(item => item is { IsCategoryHeader: false }
                                                            && item.Category == header.Category
                                                            && item.IsSearchMatch);
        }

        RefillShown(VisibleFavorites, SidebarWorkspaceStore.Instance.Favorites, searchText);
        RefillShown(VisibleRecents, SidebarWorkspaceStore.Instance.Recents, searchText);

        this.RaisePropertyChanged(nameof(IsSidebarSearching));
        this.RaisePropertyChanged(nameof(IsSidebarSearchEmpty));
    }

    /// <summary>
    /// An opened record joins the recents once it is known; a page still loading its record is
    /// recorded again once loaded, under the name it then has.
    /// </summary>
    private static void RecordOpened(IEntityPage page)
    {
        if (page.EntityRef.Id != Guid.Empty)
            SidebarWorkspaceStore.Instance.Record(page.EntityRef, page.EntityDisplayName);
        if (page is LazyLoadedViewModelBase { IsLoaded: false } loading)
            loading.WhenAnyValue(x => x.IsLoaded).Where(loaded => loaded).Take(1).Subscribe(_ => RecordOpened(page));
    }

    /// <summary>In-place refill of what a section shows — never by reassigning the collection.</summary>
    private void RefillShown(ObservableCollection<SidebarEntityItem> shown,
        IEnumerable<SidebarEntityItem> all, string typed)
    {
        shown.Clear();
        foreach (var item in all.Where(item => SearchText.Matches(item.Name, typed)))
            shown.Add(item);
    }

    /// <summary>
    /// Hides or shows the items of the category, moves the selection to the dashboard when the
    /// category being folded holds the page on screen, and saves the folded names so the next
    /// launch starts with the same folds.
    /// </summary>
    private void ToggleCategory(MenuItem header)
    {
        header.IsExpanded = !header.IsExpanded;
        foreach (var item in MenuItems.Where(m => m is { IsCategoryHeader: false } && m.Category == header.Category))
            item.IsVisibleInSidebar = header.IsExpanded;

        // Folding the category the user is on hands the page over to the dashboard, and
        // remembers which item that was — a fold is never supposed to look like navigation.
        // Unfolding gives it back, once.
        if (!header.IsExpanded)
        {
            var shown = MenuItems.FirstOrDefault(m => m is { IsCategoryHeader: false, IsSelected: true });
            if (shown?.Category == header.Category)
            {
                // Only one remembered selection is kept per category, and re-expanding consumes
                // it. The restore only happens while the dashboard is still showing, so a page the
                // user chose while the category was folded is never overridden.
                _foldedCategorySelections[header.Category!] = shown;
                // DashboardMenuIndex is a public field that is never assigned in this class, so it
                // stays at 0 unless set from outside. The dashboard's Order of 0 and the absence
                // of a header before it put the dashboard at index 0 when no contribution sorts
                // ahead of it.
                MenuItem = MenuItems[DashboardMenuIndex];
            }
        }
        else if (_foldedCategorySelections.Remove(header.Category!, out var restore))
            if (MenuItem?.Type == typeof(DashboardViewModel)) MenuItem = restore;

        var settings = AppSettingsManager.Instance.Settings;
        settings.SidebarCollapsedCategories ??= [];
        if (header.IsExpanded) settings.SidebarCollapsedCategories.Remove(header.Category!);
        else if (!settings.SidebarCollapsedCategories.Contains(header.Category!))
            settings.SidebarCollapsedCategories.Add(header.Category!);
        // The returned task is not awaited, so the toggle does not wait for the write.
        AppSettingsManager.Instance.SaveSettings();
    }

    /// <summary>Navigate to the Nth visible page.</summary>
    public void NavigateToMenuNumber(int number)
    {
        // Counts item numbers across all page items, headers excluded, so the numbers line up with
        // the shortcut hints given at construction.
        var pages = MenuItems.Where(item => !item.IsCategoryHeader).ToList();
        if (number < 1 || number > pages.Count) return;
        MenuItem = pages[number - 1];
    }

    private async Task OpenSidebarEntity(SidebarEntityItem item)
    {
        try
        {
            if (item.IsPage)
            {
                // A page entry behaves as the menu does.
                if (MenuItems.FirstOrDefault(m => m is { IsCategoryHeader: false }
                                                  && m.Type?.Name == item.PageType) is { } page)
                    MenuItem = page;
                return;
            }

            // The entity router is the one way into a record's page.
            var entityUi = ApplicationServiceProvider.ResolveService<IEntityUi>();
            if (!entityUi.CanOpen(item.EntityType)) return;

            await entityUi.OpenDetailAsync(new EntityRef(item.EntityType, item.Id), context: this);
        }
        catch (Exception exception)
        {
            await Dispatcher.UIThread.InvokeAsync(() => ShowErrorAlert(exception.Message));
        }
    }

    public void UnFocusSearchTextBox()
    {
        UnFocusSearchTextBoxEvent?.Invoke(null, EventArgs.Empty);
    }
    /// <summary>
    /// setSelected assigns MenuItem from the index, using silentSet so the handler does not
    /// navigate away from the view model the router just showed. After that the selected type is
    /// highlighted and every other item is cleared, with headers included, since their Type is
    /// null.
    /// </summary>
    private void ChangeMenuItemSelection(int newIndex, bool setSelected = false, bool silentSet = false)
    {
        if (setSelected)
        {
            if (newIndex < 0 || newIndex >= MenuItems.Count) return;
            _menuItemSetSilently = silentSet;
            MenuItem = MenuItems[newIndex];
            // The flag is reset right after the assignment in case no handler ran to consume it.
            // An example is when the value did not change, because WhenAnyValue does not fire on
            // an equal value.
            _menuItemSetSilently = false;
        }

        if (MenuItem is null) return;

        MenuItem.IsSelected = true;
        foreach (var item in MenuItems)
            if (item.Type != MenuItem.Type)
                item.IsSelected = false;
    }

    private void ClearMenuItemSelection()
    {
        foreach (var item in MenuItems)
            item.IsSelected = false;
        MenuItem = null;
    }

    public ReactiveCommand<Unit, Unit> CloseSlidingContentCommand => ReactiveCommand.CreateFromTask(CloseSlidingContent);

    private async Task CloseSlidingContent()
    {
        // Only the click outside a panel comes through here, and it is honoured only when the open
        // panel allowed closing that way.
        if (!IsSliderCloseWithDoubleTabOfOutsideContent)
            return;

        SlidingContentService.Instance.CloseSlidingContent<object>(null);
    }

    /// <summary>
    /// Runs at most twice because there are only two slots, bottom and top. Each close request pops
    /// the top slot first and the bottom one only when the top is shut, so two calls empty both.
    /// The level check stops early once both are closed, so a single open panel gets a single call.
    /// </summary>
    private void CloseAllSlidingContent()
    {
        // Plusieurs niveaux peuvent rester empilés: chaque CloseSlidingContent ferme et
        // dépile un niveau. Les boucler évite qu'un panneau du dessous reste ouvert sur
        // l'écran suivant — auquel cas un "nouveau" clic ouvrait un second panneau sur le
        // premier au lieu d'un panneau de plus en plus étroit.
        for (var level = 0; level < 2 && (IsSlidingContentOpen || IsSlidingTopContentOpen); level++)
            SlidingContentService.Instance.CloseSlidingContent<object>(null);

        if (IsSlidingContentOpen || IsSlidingTopContentOpen)
            AppLog.Warning("Un panneau reste compté ouvert après navigation (bas: {Bottom}, haut: {Top})",
                IsSlidingContentOpen, IsSlidingTopContentOpen);
    }

    public ReactiveCommand<Unit, Unit> CloseTopSlidingContentCommand => ReactiveCommand.CreateFromTask(CloseTopSlidingContent);

    private async Task CloseTopSlidingContent()
    {
        if (!IsTopSliderCloseWithDoubleTabOfOutsideContent)
            return;

        SlidingContentService.Instance.CloseSlidingContent<object>(null);
    }

    private async Task OpenSettings()
    {
        IsCloseSettingsPopup = false;
        IsUserProfilePopupOpen = false;
        if (_settingsPageType is null) return;

        await NavigateToPageAsync(_settingsPageType);
    }

    /// <summary>
    /// Opens the user guide in the user's own browser — the guide is a page, and an
    /// application window publishing a help document would be heavier than the guide itself.
    /// </summary>
    private void OpenGuide()
    {
        IsCloseSettingsPopup = false;
        var url = ApplicationServiceProvider.ResolveService<IConfiguration>()["HelpGuideUrl"]
                  ?? "https://updates.example/user-guide.html";
        try
        {
            System.Diagnostics.Process.Start(
                new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch (Exception exception)
        {
            // An unreachable browser is not the user's failure, and does not merit an alert box.
            AppLog.Warning(exception, "Could not open the user guide");
        }
    }

    private async Task OpenAboutWindow()
    {
        IsCloseSettingsPopup = false;
        // Application.Current is dereferenced with ! here, unlike the guarded checks elsewhere.
        if (Application.Current!.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
            return;
        await new AboutWindow().ShowDialog(desktop.MainWindow!);
    }

    private async Task CheckUpdates()
    {
        IsCloseSettingsPopup = false;
        try
        {
            // The *available* version may differ from the installed one (companion apps).
            var outcome = await ApplicationServiceProvider.ResolveService<AutoUpdateService>()
                .CheckForUpdatesInteractive();
            // Every outcome other than Started is shown as an alert. Outcomes not listed fall back
            // to the generic failure text.
            if (outcome != AutoUpdateCheckOutcome.Started)
                await Dispatcher.UIThread.InvokeAsync(() => ShowErrorAlert(
                    LanguageLocalizer.Instance[outcome switch
                    {
                        AutoUpdateCheckOutcome.NotConfigured => "AutoUpdateNotConfigured",
                        AutoUpdateCheckOutcome.AlreadyRunning => "AutoUpdateAlreadyRunning",
                        AutoUpdateCheckOutcome.UpToDate => "AutoUpdateUpToDate",
                        _ => "AutoUpdateCheckFailed",
                    }]));
        }
        catch (Exception exception)
        {
            AppLog.Error(exception, "Auto-update: interactive check could not run");
            await Dispatcher.UIThread.InvokeAsync(() => ShowErrorAlert(exception.Message));
        }
    }

    [Reactive] public bool IsOpenPictureViewer { get; set; }
    [Reactive] public Bitmap? FullScreenImage { get; set; }

    private List<Bitmap> _picturesToView = [];

    [Reactive] public bool IsThereBackwardPicture { get; set; }

    public ReactiveCommand<Unit, Unit> BackwardPictureCommand => ReactiveCommand.Create(() =>
    {
        if (!IsThereBackwardPicture) return;

        _currentPictureIndex--;
        RotationAngle = 0;
        IsPictureZoomed = false;
        FullScreenImage = _picturesToView[_currentPictureIndex];

        IsThereBackwardPicture = _currentPictureIndex > 0;
        IsThereForwardPicture = _currentPictureIndex < _picturesToView.Count - 1;
    });

    [Reactive] public bool IsThereForwardPicture { get; set; }

    public ReactiveCommand<Unit, Unit> ForwardPictureCommand => ReactiveCommand.Create(() =>
    {
        if (!IsThereForwardPicture) return;

        _currentPictureIndex++;
        RotationAngle = 0;
        IsPictureZoomed = false;
        FullScreenImage = _picturesToView[_currentPictureIndex];

        IsThereBackwardPicture = _currentPictureIndex > 0;
        IsThereForwardPicture = _currentPictureIndex < _picturesToView.Count - 1;
    });

    public ReactiveCommand<Unit, Unit> ClosePictureViewerCommand => ReactiveCommand.Create(ClosePicturesViewer);

    // Tear the viewer down fully.
    private void ClosePicturesViewer()
    {
        IsOpenPictureViewer = false;
        IsPictureZoomed = false;
        FullScreenImage = null;
        RotationAngle = 0;
        _picturesToView.Clear();
        _currentPictureIndex = 0;
        PicturesGalleryService.Instance.IsThereFullScreenView = false;
    }

    [Reactive] public bool IsPictureZoomed { get; set; }

    public ReactiveCommand<Unit, Unit> ZoomPictureCommand =>
        ReactiveCommand.Create(() => { IsPictureZoomed = (!IsPictureZoomed); });

    public ReactiveCommand<Unit, Unit> ZoomInPictureCommand =>
        ReactiveCommand.Create(() => { IsPictureZoomed = true; });

    public ReactiveCommand<Unit, Unit> ZoomOutPictureCommand =>
        ReactiveCommand.Create(() => { IsPictureZoomed = false; });

    [Reactive] public double RotationAngle { get; set; }

    public ReactiveCommand<Unit, Unit> RotatePictureCommand => ReactiveCommand.CreateFromTask(async () =>
    {
        var newAngle = RotationAngle + 90;
        // Wraps back to 0 after 270. AnimateRotationTo then turns from 270 to 0 by +90 across the
        // seam, not -270.
        if (newAngle >= 360) newAngle = 0;
        await AnimateRotationTo(newAngle, TimeSpan.FromMilliseconds(160));
    });

    /// <summary>
    /// Animates <see cref="RotationAngle"/> to <paramref name="targetAngle"/> over
    /// <paramref name="duration"/>, interpolating along the shortest arc.
    /// </summary>
    private async Task AnimateRotationTo(double targetAngle, TimeSpan duration)
    {
        const double frameInterval = 1.0 / 60; // ~60 fps
        var startAngle = RotationAngle % 360;
        targetAngle %= 360;

        // Shortest way around the circle, signed: a right turn normally, a left turn past the seam.
        var diff = targetAngle - startAngle;
        // Keeps diff within (-180, 180]. For example, 270 to 0 gives -270, which becomes +90.
        if (diff > 180)
        {
            diff -= 360;
        }
        else if (diff < -180)
        {
            diff += 360;
        }

        // 0.16 s divided by 1/60 gives 9.6, truncated to 9 frames. A duration shorter than one
        // frame gives 0 frames and jumps straight to the target below.
        var totalFrames = (int)(duration.TotalSeconds / frameInterval);
        for (var i = 1; i <= totalFrames; i++)
        {
            await Task.Delay(TimeSpan.FromSeconds(frameInterval));
            var t = (double)i / totalFrames;
            // Intermediate angles can leave [0, 360), for example 270 + 45 = 315 and then 360. The
            // final assignment snaps to the normalised target.
            RotationAngle = startAngle + diff * t;
        }

        RotationAngle = targetAngle;
    }

    [Reactive] public bool IsDeletePictureIconVisible { get; set; }

    private ReactiveCommand<Bitmap, Unit> DeletePictureCommand { get; set; }

    /// <summary>
    /// The viewer's delete button: confirms, closes the viewer, and only then runs
    /// the host's delete — the host's command is what persists the deletion and refreshes
    /// the screen behind, and it is safe to run now, when no viewer reads the list any more.
    /// </summary>
    public ReactiveCommand<Unit, Unit> DeletePictureInterceptorCommand => ReactiveCommand.CreateFromTask(async () =>
    {
        if (DeletePictureCommand is null || FullScreenImage is null) return;

        var window = new ConfirmationWindow
        {
            DataContext = new ConfirmationViewModel(
                async () =>
                {
                    // The picture is captured before ClosePicturesViewer sets FullScreenImage to
                    // null.
                    var picture = FullScreenImage;
                    ClosePicturesViewer();
                    await DeletePictureCommand.Execute(picture);
                },
                LanguageLocalizer.Instance["DeletePictureConfirmation"],
                ConfirmationNature.Delete)
        };
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime)
            return;

        await window.ShowDialog(((IClassicDesktopStyleApplicationLifetime)Application.Current!.ApplicationLifetime!).MainWindow);
    });

    public ReactiveCommand<Window, Unit> CloseCommand => ReactiveCommand.CreateFromTask<Window>(async (mainWindow) =>
    {
        var window = new ConfirmationWindow
        {
            DataContext = new ConfirmationViewModel(
                () =>
                {
                    mainWindow.Close();
                    return Task.CompletedTask;
                }, LanguageLocalizer.Instance["MasterWindowCloseConfirmation"], ConfirmationNature.Close)
        };

        await window.ShowDialog(mainWindow);
    });
}
