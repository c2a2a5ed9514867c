/*
 * Opens the signed-in administrator's master page in a headless window and checks what the
 * sidebar, company card, notification bell, presence list, menu and top bar draw. Every test
 * starts from SignedIn.MasterAsync and shares singletons such as SidebarWorkspaceStore and the
 * service provider, so each one puts back what it changes. Until pumps the UI dispatcher while
 * polling, which lets background loads and posted updates reach the view before the assertions
 * run.
 */
using System.Reactive.Linq;
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CytaVex.Agenda;
using CytaVex.Agendas;
using CytaVex.Agendas.Dtos;
using CytaVex.Apps.Module.Crm.Services;
using CytaVex.Apps.MVVM.Data;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.Services;
using CytaVex.Apps.ViewModels.Authorization;
using CytaVex.Apps.ViewModels.Home;
using CytaVex.Apps.Views.Home;
using CytaVex.Authorization;
using CytaVex.Company;
using CytaVex.Company.Services;
using CytaVex.Domain;
using CytaVex.EntityFrameworkCore;
using CytaVex.Modularity;
using CytaVex.Modules.Documents.Services;
using CytaVex.Modules.Settings.ViewModels.Tabs.UserSettings;
using CytaVex.Realtime;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.Apps.Tests;

/// <summary>The main window of the signed-in administrator: its sidebar, company card, bell and top bar.</summary>
public class MainWindowTests
{
    /// <summary>
    /// Polls up to 400 times at 25 ms, about ten seconds, running the dispatcher's queued jobs each
    /// round; the final assertion fails the test if the condition never held.
    /// </summary>
    static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 400 && !done(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
        Assert.True(done());
    }

    static MasterPage Show(MasterPageViewModel master)
    {
        // A fixed 1400 × 900 size gives the layout room to place the sidebar rows before positions
        // are read.
        var window = new MasterPage { DataContext = master, Width = 1400, Height = 900 };
        window.Show();
        // One pass over the queued jobs lets the first layout and bindings complete before the
        // caller inspects controls.
        Dispatcher.UIThread.RunJobs();
        return window;
    }

    static LoginPageViewModel SignIn(string userName, string password)
    {
        // Built through the service provider so the page gets the shell's real sign-in services;
        // the caller runs LoginCommand.
        var login = ApplicationServiceProvider.CreateInstance<LoginPageViewModel>();
        login.Username = userName;
        login.Password = password;
        return login;
    }

    [AvaloniaFact]
    public async Task Favourite_rows_stand_one_under_the_other()
    {
        var master = await SignedIn.MasterAsync();
        foreach (var name in new[] { "Samia Haddad", "Yacine Belkacem" })
        {
            // Recording puts the entry at the head of Recents, so Recents[0] is the one just
            // opened and is the one pinned.
            SidebarWorkspaceStore.Instance.Record(new EntityRef("Client", Guid.NewGuid()), name);
            await master.PinSidebarEntityCommand.Execute(SidebarWorkspaceStore.Instance.Recents[0]);
        }

        var window = Show(master);
        var rows = window.FindControl<ItemsControl>("FavoritesList")!.GetVisualDescendants().OfType<Button>()
            .Where(button => button.Classes.Contains("SidebarEntity")).ToList();
        // The last two buttons are the two rows just pinned, and their top-left corners are
        // compared in window coordinates.
        var first = rows[^2].TranslatePoint(default, window)!.Value;
        var second = rows[^1].TranslatePoint(default, window)!.Value;
        window.Close();

        Assert.Equal(first.X, second.X);
        // Same X and a second top at least one row height lower means the rows stack vertically
        // without overlap.
        Assert.True(second.Y >= first.Y + rows[^2].Bounds.Height);
    }

    [AvaloniaFact]
    public async Task Each_recent_and_favourite_is_drawn_once_in_the_sidebar()
    {
        var master = await SignedIn.MasterAsync();
        var store = SidebarWorkspaceStore.Instance;
        // Emptying recents and unpinning every favourite gives a known start of zero rows in each
        // list.
        store.ClearRecents();
        foreach (var pinned in store.Favorites.ToList()) store.TogglePin(pinned);
        var window = Show(master);
        // A record opened from a list is recorded on the thread its row selection runs on.
        var opening = Task.Run(() =>
        {
            foreach (var name in new[] { "Amel Saidi", "Bilal Mansouri" })
            {
                store.Record(new EntityRef("Client", Guid.NewGuid()), name);
                store.TogglePin(store.Recents[0]);
            }
        });
        // Waiting through Until keeps the dispatcher running while the worker thread changes the
        // store.
        await Until(() => opening.IsCompleted);
        // One more pass drains any update posted after the task finished.
        Dispatcher.UIThread.RunJobs();
        int Rows(string list) => window.FindControl<ItemsControl>(list)!.GetVisualDescendants().OfType<Button>()
            .Count(button => button.Classes.Contains("SidebarEntity"));
        var drawn = (Rows("RecentsList"), Rows("FavoritesList"));
        window.Close();

        // Two records must appear once in each list, so a row drawn twice by the cross-thread
        // updates makes a count larger than 2.
        Assert.Equal((2, 2), drawn);
    }

    [AvaloniaFact]
    public async Task Another_user_signing_in_sees_their_own_favourites_and_recents()
    {
        await SignedIn.MasterAsync();
        var client = new EntityRef("Client", Guid.NewGuid());
        SidebarWorkspaceStore.Instance.Record(client, "Samia Haddad");
        SidebarWorkspaceStore.Instance.TogglePin(SidebarWorkspaceStore.Instance.Recents[0]);

        // Signing in as another account switches the store to that user's entries, and the
        // snapshot is taken before switching back.
        await SignIn("user", "user").LoginCommand.Execute();
        var signedIn = AppSession.CurrentUser?.UserName;
        var shownToUser = SidebarWorkspaceStore.Instance.Favorites.Concat(SidebarWorkspaceStore.Instance.Recents).ToList();
        // Signing back in with the administrator's changed password restores the session for later
        // tests, and the pinned client must be found again.
        await SignIn(SignedIn.UserName, SignedIn.NewPassword).LoginCommand.Execute();

        Assert.Equal("user", signedIn);
        Assert.DoesNotContain(shownToUser, item => item.Id == client.Id);
        Assert.Equal(SignedIn.UserName, AppSession.CurrentUser.UserName);
        Assert.Contains(SidebarWorkspaceStore.Instance.Favorites, item => item.Id == client.Id);
    }

    [AvaloniaFact]
    public async Task The_other_companies_of_the_card_are_written_in_the_popup_text_colour()
    {
        var master = await SignedIn.MasterAsync();
        var companies = ApplicationServiceProvider.ResolveService<ICompanyService>();
        // A random six-character hex suffix keeps the company name unique across runs.
        var other = await companies.CreateAsync(new CompanyDto { Name = "Atlas Promotion " + Guid.NewGuid().ToString("N")[..6] });
        // The user joins the new company under the current role so that the card's list includes
        // it.
        await companies.AddUserToCompany(other.Id, AppSession.UserId!.Value, ApplicationLocalDataProvider.CurrentUserRole.Id);
        // Notifying the company context that details changed makes the card reload its companies.
        ShellSession.Services.GetRequiredService<ICompanyContextService>().NotifyCompaniesDetailsChanged();
        await Until(() => master.CompanyVm.IsLoaded && master.CompanyVm.Companies.Any(company => company.Name == other.Name));

        var window = new Window { Content = new CompanyView { DataContext = master.CompanyVm }, Width = 300, Height = 600 };
        window.Show();
        master.CompanyVm.IsSelectionPopupOpen = true;
        Dispatcher.UIThread.RunJobs();
        var popup = window.GetVisualDescendants().OfType<Popup>().Single();
        // Single fails if the name is drawn twice or not at all.
        var name = popup.Child!.GetVisualDescendants().OfType<TextBlock>().Single(text => text.Text == other.Name);
        // The card popups are drawn in AppCardBrush, white in the light theme.
        var background = Colors.White;
        var foreground = ((ISolidColorBrush)name.Foreground!).Color;
        master.CompanyVm.IsSelectionPopupOpen = false;
        window.Close();

        // A foreground equal to the background would leave the company name unreadable.
        Assert.NotEqual(background, foreground);
    }

    [AvaloniaFact]
    public async Task A_company_card_that_cannot_load_the_companies_tells_the_user_why()
    {
        var master = await SignedIn.MasterAsync();
        var window = Show(master);
        // The Application's non-public lifetime field is found by its type and replaced with a
        // desktop lifetime whose MainWindow is this window, so the card's error notification has a
        // main window to appear in.
        var lifetime = typeof(Application).GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
            .Single(field => field.FieldType == typeof(Avalonia.Controls.ApplicationLifetimes.IApplicationLifetime));
        var before = lifetime.GetValue(Application.Current);
        lifetime.SetValue(Application.Current, new Avalonia.Controls.ApplicationLifetimes.ClassicDesktopStyleApplicationLifetime { MainWindow = window });
        // The company fetch fails: the login user is not set.
        var login = ApplicationLocalDataProvider.LoginResult;
        ApplicationLocalDataProvider.LoginResult = null;
        try
        {
            ShellSession.Services.GetRequiredService<ICompanyContextService>().NotifyCompaniesDetailsChanged();
            await Until(() => window.GetVisualDescendants().OfType<Avalonia.Controls.Notifications.NotificationCard>().Any());
        }
        finally
        {
            // The login result and the lifetime are restored even if no notification appears,
            // before the card is reloaded below.
            ApplicationLocalDataProvider.LoginResult = login;
            lifetime.SetValue(Application.Current, before);
        }
        // The failed load leaves the card unloaded, and a second notify with the login restored
        // must load it.
        Assert.False(master.CompanyVm.IsLoaded);
        ShellSession.Services.GetRequiredService<ICompanyContextService>().NotifyCompaniesDetailsChanged();
        await Until(() => master.CompanyVm.IsLoaded);
        window.Close();
    }

    [AvaloniaFact]
    public async Task The_bell_shows_each_value_where_the_notification_means_it()
    {
        var master = await SignedIn.MasterAsync();
        // A start at 05:47 today gives an appointment whose exact time can be found among the
        // notifications.
        var begin = DateTime.Today.AddHours(5).AddMinutes(47);
        await ApplicationServiceProvider.CreatePerCallService<IAgendaAppService>().CreateAsync(new AgendaDto
        {
            Id = Guid.NewGuid(), Title = "Visite", BeginTime = begin, EndTime = begin.AddHours(1), AgendaType = AgendaType.DeskVisit,
        });
        using var scope = ShellSession.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<PlatformDbContext>();
        var company = db.Set<CytaVex.Company.Company>().Single(c => c.Id == AppSession.CompanyId);
        var before = company.SharedFileStoragePath;
        // The shared storage path is set to a value the alert must quote, and the finally block
        // saves the old value back even if a service throws.
        company.SharedFileStoragePath = "/proc/cytavex-share";
        db.SaveChanges();
        List<ShellNotification> notifications;
        try
        {
            // Both services' notifications are gathered into one list, as the bell receives them.
            notifications = [
                .. await ApplicationServiceProvider.CreateInstance<AppointmentBadgeService>().GetNotificationsAsync(),
                .. await ApplicationServiceProvider.CreateInstance<SharedStorageAlertService>().GetNotificationsAsync()];
        }
        finally
        {
            company.SharedFileStoragePath = before;
            db.SaveChanges();
        }

        master.NotificationList = new(notifications.Select(n => new ShellNotificationRow { Notification = n, Key = Guid.NewGuid().ToString() }));
        var window = Show(master);
        master.IsNotificationPopupOpen = true;
        Dispatcher.UIThread.RunJobs();
        // Only visible TextBlocks inside open popups are kept, so hidden templates do not count.
        var texts = window.GetVisualDescendants().OfType<Popup>().Where(popup => popup.IsOpen)
            .SelectMany(popup => popup.Child!.GetVisualDescendants()).OfType<TextBlock>()
            .Where(text => text.IsEffectivelyVisible).Select(text => text.Text).ToList();
        master.IsNotificationPopupOpen = false;
        window.Close();

        // The appointment notification keeps its exact start time and carries no status.
        Assert.Contains(notifications, n => n.At == begin && n.Status is null);
        Assert.Contains(texts, text => text?.Contains("/proc/cytavex-share") == true);
        // A text starting with the language code and a colon is the localizer's missing-key form,
        // so every bell text must have resolved.
        Assert.DoesNotContain(texts, text => text?.StartsWith(LanguageLocalizer.Instance.Language + ":") == true);
    }

    [AvaloniaFact]
    public async Task Presence_sent_by_the_hub_is_drawn_once_per_person()
    {
        var master = await SignedIn.MasterAsync();
        // The cast reaches the concrete bus so that Roster can be set by reflection without a hub
        // connection.
        var bus = (RealtimeBus)ShellSession.Services.GetRequiredService<IRealtimeBus>();
        await bus.SetScreenAsync("PresenceTestScreen");
        // Two people are placed on the same screen the bus was just set to.
        typeof(RealtimeBus).GetProperty(nameof(RealtimeBus.Roster))!.SetValue(bus, new List<PresenceEntry>
        {
            new("c1", 7, "Karim Ouali", "PresenceTestScreen"), new("c2", 8, "Nadia Kaci", "PresenceTestScreen"),
        });
        var changedOffTheUiThread = 0;
        // Counts collection changes raised off the UI thread; the list must only change through
        // the dispatcher.
        master.PeopleOnThisPage.CollectionChanged += (_, _) =>
        {
            if (!Dispatcher.UIThread.CheckAccess()) changedOffTheUiThread++;
        };
        // The hub's message arrives on the connection's own thread.
        var raise = (EventHandler<IReadOnlyList<PresenceEntry>>)typeof(RealtimeBus)
            .GetField(nameof(RealtimeBus.PresenceChanged), BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(bus)!;
        await Task.Run(() => raise(bus, bus.Roster));
        await Until(() => master.PeopleOnThisPage.Count == 2);
        // Leaving the screen and stopping the bus keep this presence out of later tests.
        await bus.SetScreenAsync(null);
        await bus.StopAsync();

        Assert.Equal(0, changedOffTheUiThread);
        // Each person's initials are the first letters of their two names, in roster order.
        Assert.Equal(["KO", "NK"], master.PeopleOnThisPage.Select(person => person.Initials));
    }

    [AvaloniaFact]
    public async Task Each_menu_category_is_headed_once_on_screen()
    {
        var master = await SignedIn.MasterAsync();

        // Headers are compared after localizing, so two category keys that translate to the same
        // text count as a duplicate.
        var headers = master.MenuItems.Where(item => item.IsCategoryHeader)
            .Select(item => LanguageLocalizer.Instance[item.Text]).ToList();

        Assert.Equal(headers.Distinct().Count(), headers.Count);
    }

    [AvaloniaFact]
    public async Task The_top_bar_shows_the_name_saved_in_my_settings()
    {
        var master = await SignedIn.MasterAsync();
        // The settings tab loads the user's data in the background, hence the wait.
        var tab = ApplicationServiceProvider.CreateInstance<UserSettingsTabViewModel>();
        await Until(() => tab.UserData is not null);
        var (name, surname) = (tab.UserData.Name, tab.UserData.Surname);

        tab.UserData.Name = "Samia";
        tab.UserData.Surname = "Haddad";
        // Saving the tab must reach the master page, whose FullName is the first name and surname
        // joined by a space.
        tab.UpdateUserSettingCommand.Execute(null);
        await Until(() => master.FullName == "Samia Haddad");

        tab.UserData.Name = name;
        tab.UserData.Surname = surname;
        tab.UpdateUserSettingCommand.Execute(null);
        // The original names are saved back, and Trim covers an empty first name or surname.
        await Until(() => master.FullName == $"{name} {surname}".Trim());
        tab.Deactivate();
    }
}
