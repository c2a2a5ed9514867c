/*
 * Registers the settings module's contributions with the modular shell: two menu pages, the full
 * list of rights it declares, and explicit view pairings. Each Get method is a projection of fixed
 * data, and none of them depends on another.
 */
using CytaVex.Modularity;
using CytaVex.Modules.Settings.ViewModels;
using CytaVex.Modules.Settings.ViewModels.Tabs.LogsViewModels;
using CytaVex.Modules.Settings.ViewModels.Tabs.UserSettings;
using CytaVex.Modules.Settings.Views;
using CytaVex.Modules.Settings.Views.Tabs.LogsTabs;
using CytaVex.Modules.Settings.Views.Tabs.UserSettingsTabs;

namespace CytaVex.Modules.Settings;

/// <summary>
/// Settings and administration: the settings hub (the shell moves its "Settings" entry to the
/// account popup), the approvals page, the permissions the sections and their actions check,
/// and the views whose names do not follow the view-model convention. The journal's entity UI
/// (<see cref="AuditJournalUiProvider"/>) is registered by convention.
/// </summary>
public class SettingsModule : FeatureModuleBase
{
    /// <summary>Every permission the module's sections, views and role templates check.</summary>
    private static readonly string[] Permissions =
    [
        "Permissions.Settings.Ai",
        "Permissions.Settings.AiLocal",
        "Permissions.Settings.ApprovalsTitle.Create",
        "Permissions.Settings.ApprovalsTitle.Delete",
        "Permissions.Settings.ApprovalsTitle.Update",
        "Permissions.Settings.ApprovalsTitle.View",
        "Permissions.Settings.Banks",
        "Permissions.Settings.ChantierSettings",
        "Permissions.Settings.CompaniesManager",
        "Permissions.Settings.CompaniesManager.Create",
        "Permissions.Settings.CompaniesManager.Delete",
        "Permissions.Settings.CompaniesManager.Update",
        "Permissions.Settings.CompaniesManager.View",
        "Permissions.Settings.CompanySettings",
        "Permissions.Settings.CompanySettings.Create",
        "Permissions.Settings.CompanySettings.Delete",
        "Permissions.Settings.CompanySettings.Update",
        "Permissions.Settings.CompanySettings.View",
        "Permissions.Settings.Documents",
        "Permissions.Settings.Documents.Create",
        "Permissions.Settings.Documents.Delete",
        "Permissions.Settings.Documents.Update",
        "Permissions.Settings.Documents.View",
        "Permissions.Settings.Email",
        "Permissions.Settings.EmailTemplates",
        "Permissions.Settings.HrSettings",
        "Permissions.Settings.Logs",
        "Permissions.Settings.Logs.Create",
        "Permissions.Settings.Logs.Delete",
        "Permissions.Settings.Logs.Update",
        "Permissions.Settings.Logs.View",
        "Permissions.Settings.Printing",
        "Permissions.Settings.Printing.Create",
        "Permissions.Settings.Printing.Delete",
        "Permissions.Settings.Printing.Update",
        "Permissions.Settings.Printing.View",
        "Permissions.Settings.PropertiesSettings",
        "Permissions.Settings.PropertiesSettings.Create",
        "Permissions.Settings.PropertiesSettings.Delete",
        "Permissions.Settings.PropertiesSettings.Update",
        "Permissions.Settings.PropertiesSettings.View",
        "Permissions.Settings.Realtime",
        "Permissions.Settings.Roles",
        "Permissions.Settings.Roles.Create",
        "Permissions.Settings.Roles.Delete",
        "Permissions.Settings.Roles.Update",
        "Permissions.Settings.Roles.View",
        "Permissions.Settings.Settings",
        "Permissions.Settings.Settings.Create",
        "Permissions.Settings.Settings.Delete",
        "Permissions.Settings.Settings.Update",
        "Permissions.Settings.Settings.View",
        "Permissions.Settings.Treasury",
        "Permissions.Settings.UserSettings",
        "Permissions.Settings.UserSettings.Create",
        "Permissions.Settings.UserSettings.Delete",
        "Permissions.Settings.UserSettings.Update",
        "Permissions.Settings.UserSettings.View",
        "Permissions.Settings.Users",
        "Permissions.Settings.Users.Create",
        "Permissions.Settings.Users.Delete",
        "Permissions.Settings.Users.Update",
        "Permissions.Settings.Users.View",
        "Permissions.Settings.VatRates",
    ];

    /// <summary>
    /// Yields the two page entries. The Settings entry sets no RequiredPermission, while the
    /// approvals entry requires the approvals view right.
    /// </summary>
    public override IEnumerable<MenuContribution> GetMenuContributions()
    {
        // Order 1000 here against 990 below fixes the relative position of the two entries among
        // the shell's other menu contributions.
        yield return new MenuContribution
        {
            PageViewModelType = typeof(SettingsViewModel),
            Text = "Settings",
            IconResourceKey = "SettingsIcon",
            Order = 1000
        };
        // Its required right is one of the names in Permissions, so this module also contributes
        // it.
        yield return new MenuContribution
        {
            PageViewModelType = typeof(ApprovalsViewModel),
            Text = "ApprovalsTitle",
            IconResourceKey = "UserTickedIcon",
            RequiredPermission = "Permissions.Settings.ApprovalsTitle.View",
            Order = 990
        };
    }

    /// <summary>
    /// Each name becomes a contribution that carries just that name. A right the module checks but
    /// leaves out of the array is not contributed here, and a duplicated name would be contributed
    /// twice, since nothing removes repeats.
    /// </summary>
    public override IEnumerable<PermissionContribution> GetPermissionContributions() =>
        Permissions.Select(name => new PermissionContribution { Name = name });

    /// <summary>
    /// Explicit pairs for views whose names break the convention: UserSettingsTabViewModel goes
    /// with the singular UserSettingTab, and LogsViewModel with LogsTab. Renaming either side of a
    /// pair means updating it here.
    /// </summary>
    public override IEnumerable<ViewRegistration> GetViewRegistrations() =>
    [
        ViewRegistration.Create<UserSettingsTabViewModel, UserSettingTab>(),
        ViewRegistration.Create<LogsViewModel, LogsTab>(),
    ];
}
