/*
 * UI tests run on Avalonia's headless platform for the settings screen and the editors it opens.
 * The first test signs in, opens settings through the master view model's command, and shows the
 * page in a window. It then selects every section in turn and records each one that throws, yields
 * a SettingsSectionFailure, or has no registered view. All failures are collected before a single
 * assertion, so every broken section is reported together. The second test builds each editor view
 * model from one shared scope and shows its located view in a window.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.Tests;
using CytaVex.Modularity;
using CytaVex.Modules.Settings.ViewModels;
using CytaVex.Modules.Settings.Views;
using ReactiveUI;
using Microsoft.Extensions.DependencyInjection;
using CytaVex.Modules.Settings.ViewModels.Tabs.CompanySettings;
using CytaVex.Modules.Settings.ViewModels.Tabs.User;
using CytaVex.Modules.Settings.ViewModels.Tabs.Roles;
using CytaVex.Modules.Settings.ViewModels.Tabs.Printing;
using CytaVex.Modules.Settings.ViewModels.Tabs.Setting;
using CytaVex.Modules.Settings.Views.Tabs.UserTabs;
using CytaVex.Users.Dto;
using System.Reactive.Linq;

namespace CytaVex.Modules.Settings.Tests;

public class SettingsScreenTests
{
    [AvaloniaFact]
    public async Task Settings_opens_from_the_account_popup_and_every_section_shows_its_screen()
    {
        var master = await SignedIn.MasterAsync();
        await master.SettingsCommand.Execute();
        var settings = Assert.IsType<SettingsViewModel>(master.Router.GetCurrentViewModel());

        var window = new Window { Width = 1400, Height = 900, Content = new SettingsPage { DataContext = settings, ViewModel = settings } };
        window.Show();
        var failures = new List<string>();
        // The sections are copied into a list before the loop starts, so selecting one iterates a
        // fixed snapshot.
        foreach (var section in settings.Groups.SelectMany(group => group.Sections).ToList())
        {
            // An exception is recorded under the section's title key and the loop moves on, so one
            // broken section does not hide the rest.
            try
            {
                settings.SelectSectionCommand.Execute(section).Subscribe();
                Dispatcher.UIThread.RunJobs();
            }
            catch (Exception ex)
            {
                failures.Add(section.TitleKey + ": " + ex.Message);
                continue;
            }
            if (section.ViewModel is SettingsSectionFailure)
                failures.Add(section.TitleKey + ": view model");
            else if (CytaVex.Apps.Startup.AppBootstrapper.Views.TryCreateViewFor(section.ViewModel.GetType()) is null)
                failures.Add(section.TitleKey + ": no view");
        }
        // The message lists every failing section at once.
        Assert.Empty(failures);

        // A search that matches nothing should leave the page empty. The delay and the job run let
        // the search take effect before IsEmpty is read.
        settings.SearchText = "zzz-nothing";
        await Task.Delay(400);
        Dispatcher.UIThread.RunJobs();
        Assert.True(settings.IsEmpty);
        window.Close();
    }
}

public class SettingsPanelTests : IDisposable
{
    private IServiceScope _scope;
    /// <summary>
    /// The scope is created on first use and shared by every editor this test builds, then disposed
    /// with the test.
    /// </summary>
    private IServiceProvider Services => (_scope ??= ShellSession.Services.CreateScope()).ServiceProvider;
    public void Dispose() => _scope?.Dispose();

    /// <summary>The editors the sections open show in a window with their real view models.</summary>
    [AvaloniaFact]
    public async Task The_editors_the_sections_open_load_their_views()
    {
        await SignedIn.MasterAsync();
        // ActivatorUtilities fills constructor parameters from the scope. The unit editor takes
        // only its string argument, so it is constructed directly.
        object[] editors =
        [
            ActivatorUtilities.CreateInstance<AddEditCompanyViewModel>(Services),
            ActivatorUtilities.CreateInstance<UserAddEditViewModel>(Services),
            ActivatorUtilities.CreateInstance<AddEditRoleViewModel>(Services),
            ActivatorUtilities.CreateInstance<NewCompanyDocumentViewModel>(Services),
            ActivatorUtilities.CreateInstance<DocumentImageLibraryViewModel>(Services),
            new AddEditUnitViewModel("AddApartmentType"),
            ActivatorUtilities.CreateInstance<ApprovalsViewModel>(Services),
        ];
        foreach (var editor in editors)
        {
            var view = CytaVex.Apps.Startup.AppBootstrapper.Views.TryCreateViewFor(editor.GetType());
            Assert.True(view is Control, editor.GetType().Name + " has no view");
            ((Control)view).DataContext = editor;
            var window = new Window { Width = 900, Height = 800, Content = view };
            window.Show();
            Dispatcher.UIThread.RunJobs();
            // Jobs run once before and once after the short delay, so any work the view schedules
            // after it first loads also gets to run before the window closes.
            await Task.Delay(50);
            Dispatcher.UIThread.RunJobs();
            window.Close();
        }

        // The reset dialog is built as its window type with an empty UserDto, to check that it
        // opens even with no user data.
        var reset = new ResetPasswordDialogWindow { DataContext = ActivatorUtilities.CreateInstance<ResetPasswordDialogWindowViewModel>(Services, new UserDto()) };
        reset.Show();
        Dispatcher.UIThread.RunJobs();
        reset.Close();
    }
}
