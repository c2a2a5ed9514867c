/*
 * Builds the settings screen by filtering a fixed catalogue of sections once, at construction, by
 * the user's permissions and availability checks. A search text then narrows those sections into
 * groups for display. The constructor picks the starting section before any change subscriptions
 * exist: first by index, then by an environment variable, and in the key-based overload by title
 * key. OnLoadAsync then wires the throttled search and keeps each section's selected flag and the
 * shown content in step with SelectedSection. ApplyFilter is the one place that rebuilds Groups
 * and IsEmpty and repairs a selection the search has hidden.
 */
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Reactive;
using CytaVex.Ai;
using CytaVex.Apps.MVVM.Converters;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Modules.Settings.ViewModels.Tabs.Ai;
using CytaVex.Modules.Settings.ViewModels.Tabs.Banks;
using CytaVex.Modules.Settings.ViewModels.Tabs.Chantier;
using CytaVex.Modules.Settings.ViewModels.Tabs.CompanySettings;
using CytaVex.Modules.Settings.ViewModels.Tabs.Database;
using CytaVex.Modules.Settings.ViewModels.Tabs.Documents;
using CytaVex.Modules.Settings.ViewModels.Tabs.EmailSettings;
using CytaVex.Modules.Settings.ViewModels.Tabs.EmailTemplates;
using CytaVex.Modules.Settings.ViewModels.Tabs.Hr;
using CytaVex.Modules.Settings.ViewModels.Tabs.LogsViewModels;
using CytaVex.Modules.Settings.ViewModels.Tabs.Printing;
using CytaVex.Modules.Settings.ViewModels.Tabs.Realtime;
using CytaVex.Modules.Settings.ViewModels.Tabs.Roles;
using CytaVex.Modules.Settings.ViewModels.Tabs.SalesSettings;
using CytaVex.Modules.Settings.ViewModels.Tabs.Server;
using CytaVex.Modules.Settings.ViewModels.Tabs.Setting;
using CytaVex.Modules.Settings.ViewModels.Tabs.Treasury;
using CytaVex.Modules.Settings.ViewModels.Tabs.User;
using CytaVex.Modules.Settings.ViewModels.Tabs.UserSettings;
using CytaVex.Modules.Settings.ViewModels.Tabs.Validations;
using CytaVex.Modules.Settings.ViewModels.Tabs.VatRates;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Settings.ViewModels;

public class SettingsViewModel : LazyLoadedViewModelBase, IRoutableViewModel
{
    /// <summary>
    /// Sections the current user may see, fixed at construction. Every filter, lookup and selection
    /// works on this list, so a permission or availability change needs a new view model.
    /// </summary>
    private readonly List<SettingsSection> _allSections;
    /// <summary>
    /// Replaced whole by ApplyFilter rather than edited, so the view sees one property change per
    /// search.
    /// </summary>
    [Reactive] public ObservableCollection<SettingsGroup> Groups { get; set; } = [];
    [Reactive] public SettingsSection? SelectedSection { get; set; }
    [Reactive] public string? SearchText { get; set; }
    /// <summary>
    /// True when the search leaves no visible section, and also when the user may see no section at
    /// all.
    /// </summary>
    [Reactive] public bool IsEmpty { get; set; }
    /// <summary>
    /// Computed, so it raises no change of its own; the SelectedSection subscription in OnLoadAsync
    /// raises it.
    /// </summary>
    public object? SelectedContent => SelectedSection?.ViewModel;

    /// <summary>
    /// Opens on the section whose TitleKey equals sectionKey ignoring case, e.g. "vatratestab"
    /// selects VatRatesTab. An unknown or hidden key keeps the selection made by the chained
    /// constructor. This choice runs last, so it overrides the environment variable.
    /// </summary>
    public SettingsViewModel(IScreen screen, string sectionKey) : this(screen)
    {
        SelectedSection = _allSections.FirstOrDefault(s => string.Equals(s.TitleKey, sectionKey, StringComparison.OrdinalIgnoreCase))
                          ?? SelectedSection;
    }

    public SettingsViewModel(IScreen screen, int selectedTabIndex = 0)
    {
        HostScreen = screen;

        // Both checks run once, here. The availability check runs only for sections that passed
        // the permission check, because chained Where tests each element in turn.
        _allSections = BuildSections()
            .Where(section => section.RequiredPermission is null ||
                              PermissionConverter.CheckPermission(section.RequiredPermission))
            .Where(section => section.IsAvailable is null || section.IsAvailable())
            .ToList();

        GoBackCommand = ReactiveCommand.CreateFromTask(ExecuteGoBackCommand);
        // Only clears SearchText; the filter then reruns through the throttled subscription, not
        // at once.
        ClearSearchCommand = ReactiveCommand.Create(() => { SearchText = null; });
        SelectSectionCommand = ReactiveCommand.Create<SettingsSection>(section => { SelectedSection = section; });

        // Runs while SelectedSection is still null, so here it only fills Groups and IsEmpty and
        // cannot move a selection.
        ApplyFilter();

        // The index counts the sections left after filtering, so the same index can land on
        // different sections for users with different permissions. An out-of-range or negative
        // index falls back to the first section, and with no sections the selection stays null.
        SelectedSection = _allSections.ElementAtOrDefault(selectedTabIndex) ?? _allSections.FirstOrDefault();

        // A non-blank CYTAVEX_SETTINGS_SECTION value opens that section by title key, ignoring
        // case; an unmatched value leaves the index-based choice in place.
        var startupSection = Environment.GetEnvironmentVariable("CYTAVEX_SETTINGS_SECTION");
        if (!string.IsNullOrWhiteSpace(startupSection))
        {
            SelectedSection = _allSections.FirstOrDefault(s => string.Equals(s.TitleKey, startupSection, StringComparison.OrdinalIgnoreCase))
                              ?? SelectedSection;
        }

        BeginLoading();
    }

    protected override Task OnLoadAsync()
    {
        Loaded(false);

        // Skip(1) drops the current value that WhenAnyValue emits on subscribing, since the
        // constructor already filtered for it. Throttle waits for 150 ms without changes, so
        // typing three letters quickly filters only once. Its output arrives off the UI thread,
        // hence ObserveOn before ApplyFilter replaces bound properties.
        this
            .WhenAnyValue(x => x.SearchText)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(150))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => ApplyFilter());

        // WhenAnyValue emits the current value at once, so the selection chosen in the constructor
        // shows in the IsSelected flags and SelectedContent as soon as loading runs.
        // ReferenceEquals compares identity, which works because every section comes from the
        // single list built at construction.
        this.WhenAnyValue(x => x.SelectedSection)
            .Subscribe(selected =>
            {
                foreach (var section in _allSections)
                    section.IsSelected = ReferenceEquals(section, selected);

                this.RaisePropertyChanged(nameof(SelectedContent));
            });

        Loaded(true);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns new section objects on each call. Order matters: it sets which section a tab index
    /// points to, the order of sections within a group and, through GroupBy, the order of the
    /// groups. A section with no RequiredPermission skips the permission check, as Validations
    /// does, and one with no IsAvailable skips the availability check. Factories are lambdas, so no
    /// tab view model is created here.
    /// </summary>
    public static IEnumerable<SettingsSection> BuildSections() =>
    [
        // Company group
        new()
        {
            // TitleKey is also what the key-based constructor, the environment variable and
            // ExecuteGoBackCommand match on, so renaming a key changes those lookups.
            TitleKey = "CompanySettings",
            DescriptionKey = "CompanySettingsDescription",
            IconKey = "OverviewIcon",
            GroupKey = "SettingsGroupCompany",
            RequiredPermission = "Permissions.Settings.CompanySettings.View",
            ViewModelFactory = () => ApplicationServiceProvider.CreateInstance(typeof(CompanySettingsTabViewModel))
        },
        new()
        {
            TitleKey = "CompaniesManager",
            DescriptionKey = "CompaniesManagerDescription",
            IconKey = "UserGroupIcon",
            GroupKey = "SettingsGroupCompany",
            RequiredPermission = "Permissions.Settings.CompaniesManager.View",
            ViewModelFactory = () => ApplicationServiceProvider.CreateInstance(typeof(CompaniesManagerTabViewModel))
        },
        new()
        {
            TitleKey = "Settings",
            DescriptionKey = "PropertySettingsDescription",
            IconKey = "ProjectListIcon",
            GroupKey = "SettingsGroupCompany",
            RequiredPermission = "Permissions.Settings.PropertiesSettings.View",
            ViewModelFactory = () => ApplicationServiceProvider.CreateInstance(typeof(SettingsTabViewModel))
        },

        // People & access group
        new()
        {
            TitleKey = "Users",
            DescriptionKey = "UsersDescription",
            IconKey = "UserGroupFillIcon",
            GroupKey = "SettingsGroupPeople",
            RequiredPermission = "Permissions.Settings.Users.View",
            ViewModelFactory = () => ApplicationServiceProvider.CreateInstance(typeof(UserTabViewModel))
        },
        new()
        {
            TitleKey = "Roles",
            DescriptionKey = "RolesDescription",
            IconKey = "UserPermissionIcon",
            GroupKey = "SettingsGroupPeople",
            RequiredPermission = "Permissions.Settings.Roles.View",
            ViewModelFactory = () => ApplicationServiceProvider.CreateInstance(typeof(RolesTabViewModel))
        },
        new()
        {
            TitleKey = "UserSettings",
            DescriptionKey = "UserSettingsDescription",
            IconKey = "DocumentFileIcon",
            GroupKey = "SettingsGroupPeople",
            RequiredPermission = "Permissions.Settings.UserSettings.View",
            ViewModelFactory = () => ApplicationServiceProvider.CreateInstance(typeof(UserSettingsTabViewModel))
        },
        new()
        {
            TitleKey = "HrSettingsTab",
            DescriptionKey = "HrSettingsTabDescription",
            IconKey = "UserGroupIcon",
            GroupKey = "SettingsGroupPeople",
            RequiredPermission = "Permissions.Settings.HrSettings",
            ViewModelFactory = () => ApplicationServiceProvider.CreateInstance(typeof(HrSettingsTabViewModel))
        },

        new()
        {
            TitleKey = "ChantierSettingsTab",
            DescriptionKey = "ChantierSettingsTabDescription",
            IconKey = "BuildingIcon",
            GroupKey = "SettingsGroupCompany",
            RequiredPermission = "Permissions.Settings.ChantierSettings",
            ViewModelFactory = () => ApplicationServiceProvider.CreateInstance(typeof(ChantierSettingsTabViewModel))
        },
        new()
        {
            TitleKey = "Validations",
            DescriptionKey = "ValidationsDescription",
            IconKey = "UserPermissionIcon",
            GroupKey = "SettingsGroupCompany",
            ViewModelFactory = () => ApplicationServiceProvider.CreateInstance(typeof(ValidationsTabViewModel))
        },
        new()
        {
            TitleKey = "VatRatesTab",
            DescriptionKey = "VatRatesTabDescription",
            IconKey = "SettingsIcon",
            GroupKey = "SettingsGroupCompany",
            RequiredPermission = "Permissions.Settings.VatRates",
            ViewModelFactory = () => ApplicationServiceProvider.CreateInstance(typeof(VatRatesTabViewModel))
        },
        new()
        {
            TitleKey = "TreasuryTab",
            DescriptionKey = "TreasuryTabDescription",
            IconKey = "CashierIcon",
            GroupKey = "SettingsGroupCompany",
            RequiredPermission = "Permissions.Settings.Treasury",
            ViewModelFactory = () => ApplicationServiceProvider.CreateInstance(typeof(TreasuryTabViewModel))
        },
        new()
        {
            TitleKey = "BanksTab",
            DescriptionKey = "BanksTabDescription",
            IconKey = "CashierIcon",
            GroupKey = "SettingsGroupCompany",
            RequiredPermission = "Permissions.Settings.Banks",
            ViewModelFactory = () => ApplicationServiceProvider.CreateInstance(typeof(BanksTabViewModel))
        },
        new()
        {
            TitleKey = "SalesSettingsTab",
            DescriptionKey = "SalesSettingsTabDescription",
            IconKey = "SettingsIcon",
            GroupKey = "SettingsGroupCompany",
            RequiredPermission = "Permissions.Ventes.Devis",
            ViewModelFactory = () => ApplicationServiceProvider.CreateInstance(typeof(SalesSettingsTabViewModel))
        },
        new()
        {
            TitleKey = "EmailTemplatesTab",
            DescriptionKey = "EmailTemplatesTabDescription",
            IconKey = "EmailIcon",
            GroupKey = "SettingsGroupCompany",
            RequiredPermission = "Permissions.Settings.EmailTemplates",
            ViewModelFactory = () => ApplicationServiceProvider.CreateInstance(typeof(EmailTemplatesTabViewModel))
        },
        new()
        {
            TitleKey = "EmailSettingsTab",
            DescriptionKey = "EmailSettingsTabDescription",
            IconKey = "EmailIcon",
            GroupKey = "SettingsGroupCompany",
            RequiredPermission = "Permissions.Settings.Email",
            ViewModelFactory = () => ApplicationServiceProvider.CreateInstance(typeof(EmailSettingsTabViewModel))
        },

        // System & integration group
        new()
        {
            TitleKey = "Documents",
            DescriptionKey = "SettingsDocumentsDescription",
            IconKey = "DocumentFileIcon",
            GroupKey = "SettingsGroupSystem",
            RequiredPermission = "Permissions.Settings.Documents.View",
            ViewModelFactory = () => ApplicationServiceProvider.CreateInstance(typeof(DocumentsTabViewModel))
        },
        new()
        {
            TitleKey = "Printing",
            DescriptionKey = "PrintingDescription",
            IconKey = "PrintUnfilledIcon",
            GroupKey = "SettingsGroupSystem",
            RequiredPermission = "Permissions.Settings.Printing.View",
            ViewModelFactory = () => ApplicationServiceProvider.CreateInstance(typeof(PrintingTabViewModel))
        },
        new()
        {
            TitleKey = "Database",
            DescriptionKey = "DatabaseDescription",
            IconKey = "CashierIcon",
            GroupKey = "SettingsGroupSystem",
            RequiredPermission = "Permissions.Settings.CompaniesManager.View",
            ViewModelFactory = () => ApplicationServiceProvider.CreateInstance(typeof(DatabaseTabViewModel))
        },
        new()
        {
            TitleKey = "ServerStatusTab",
            DescriptionKey = "ServerStatusTabDescription",
            IconKey = "SettingsIcon",
            GroupKey = "SettingsGroupSystem",
            RequiredPermission = "Permissions.Settings.CompaniesManager.View",
            ViewModelFactory = () => ApplicationServiceProvider.CreateInstance(typeof(ServerTabViewModel))
        },
        new()
        {
            TitleKey = "RealtimeTab",
            DescriptionKey = "RealtimeTabDescription",
            IconKey = "SettingsIcon",
            GroupKey = "SettingsGroupSystem",
            RequiredPermission = "Permissions.Settings.Realtime",
            ViewModelFactory = () => ApplicationServiceProvider.CreateInstance(typeof(RealtimeTabViewModel))
        },
        new()
        {
            TitleKey = "Logs",
            DescriptionKey = "LogsDescription",
            IconKey = "NotificationIcon",
            GroupKey = "SettingsGroupSystem",
            RequiredPermission = "Permissions.Settings.Logs.View",
            ViewModelFactory = () => ApplicationServiceProvider.CreateInstance(typeof(LogsViewModel))
        },

        // AI sections — visible only when the AI settings are exposed
        new()
        {
            TitleKey = "AiSettings",
            DescriptionKey = "AiSettingsDescription",
            IconKey = "NotificationIcon",
            GroupKey = "SettingsGroupSystem",
            IsAvailable = () => ApplicationServiceProvider.ResolveService<AiGate>().IsSettingsVisible,
            RequiredPermission = "Permissions.Settings.Ai",
            ViewModelFactory = () => ApplicationServiceProvider.CreateInstance(typeof(AiSettingsTabViewModel))
        },
        new()
        {
            TitleKey = "AiLocalTab",
            DescriptionKey = "AiLocalTabDescription",
            IconKey = "SettingsIcon",
            GroupKey = "SettingsGroupSystem",
            IsAvailable = () => ApplicationServiceProvider.ResolveService<AiGate>().IsSettingsVisible,
            RequiredPermission = "Permissions.Settings.AiLocal",
            ViewModelFactory = () => ApplicationServiceProvider.CreateInstance(typeof(LocalEngineTabViewModel))
        }
    ];

    private void ApplyFilter()
    {
        // Matches receives SearchText as it is, which may be null or empty.
        var visible = _allSections
            .Where(section => section.Matches(SearchText))
            .ToList();

        // GroupBy keeps groups in the order their first section appears in the list, and keeps
        // sections within a group in list order.
        Groups = new ObservableCollection<SettingsGroup>(visible
            .GroupBy(section => section.Group)
            .Select(group => new SettingsGroup(group.Key, group.ToList())));

        IsEmpty = visible.Count == 0;

        // Moves a selection hidden by the search to the first visible section, or to null when
        // nothing matches. A null selection is left null. So after a search that matched nothing,
        // clearing it shows the sections again with none selected.
        if (SelectedSection is not null && !visible.Contains(SelectedSection))
        {
            SelectedSection = visible.FirstOrDefault();
        }
    }

    public IScreen HostScreen { get; }
    public string? UrlPathSegment => null;
    public ReactiveCommand<Unit,Unit> GoBackCommand { get; }
    public ReactiveCommand<Unit,Unit> ClearSearchCommand { get; }
    public ReactiveCommand<SettingsSection,Unit> SelectSectionCommand { get; }

    private async Task ExecuteGoBackCommand()
    {
        // Looked up by title key. When the user may not see that section, or its view model was
        // never created, nothing is deactivated.
        var userSettingsSection = _allSections.FirstOrDefault(s => s.TitleKey == "UserSettings");
        if (userSettingsSection?.CreatedViewModel is UserSettingsTabViewModel userSettingsVm)
            userSettingsVm.Deactivate();

        // Navigates back only after the deactivation above has finished.
        await HostScreen.Router.NavigateBack.Execute();
    }
}
