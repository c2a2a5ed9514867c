/*
 * Runs the shell's jobs against the program as ShellSession builds it: the headless App, its
 * services, a seeded PostgreSQL database and the local API. Most tests first await
 * ShellSession.StartAsync or SignedIn.MasterAsync. ShellSession.StartAsync runs the start only
 * once for all tests, so state left by earlier tests carries over: the session,
 * ApplicationLocalDataProvider's role and permissions, the shared Instance services and the
 * database rows. Work that finishes in the background is waited for by polling a condition with
 * short delays and a cap on rounds. TestWidgetViewModel and BrokenWidgetViewModel are widget types
 * handed to the dashboard test.
 */
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using Avalonia.Headless.XUnit;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Threading;
using CytaVex.Apps.MVVM.Activation;
using CytaVex.Apps.MVVM.Data;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.Services;
using CytaVex.Apps.Startup;
using CytaVex.Apps.ViewModels;
using CytaVex.Apps.ViewModels.Authorization;
using CytaVex.Apps.ViewModels.Home;
using CytaVex.Apps.Views;
using CytaVex.Authorization;
using CytaVex.Domain;
using CytaVex.EntityFrameworkCore;
using CytaVex.Infrastructure;
using CytaVex.Integration;
using CytaVex.Modularity;
using CytaVex.Notifications;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;

namespace CytaVex.Apps.Tests;

/// <summary>One test per shell job, each through the shell's own view models and services.</summary>
public class ShellJobTests
{
    /// <summary>
    /// The checks read what the start left behind: an admin user among the database's users, the
    /// language strings loaded, and the licence service registered in the provider.
    /// </summary>
    [AvaloniaFact]
    public async Task The_start_builds_the_services_and_creates_and_seeds_the_database()
    {
        await ShellSession.StartAsync();

        using var scope = ShellSession.Services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<PlatformDbContext>();
        Assert.Contains("admin", context.Users.Select(user => user.UserName).ToList());
        Assert.True(LanguageLocalizer.Instance.IsLoaded);
        Assert.NotNull(ShellSession.Services.GetService<ICryptlexService>());
    }

    /// <summary>
    /// The .invalid top-level name is reserved and never resolves, so saving cannot reach a server.
    /// The dialog must then report failure with a status text, stay open (Closed is never raised)
    /// and leave no file at OverridePath.
    /// </summary>
    [AvaloniaFact]
    public async Task The_database_setup_reports_an_unreachable_server_and_saves_nothing()
    {
        await ShellSession.StartAsync();
        var setup = ShellSession.Services.GetRequiredService<IDatabaseSetupService>();
        var dialog = new DatabaseSetupViewModel(setup, "Server=nohost.invalid,1433;Database=CytaVex;User Id=sa;Password=wrong;");
        var closed = false;
        dialog.Closed += (_, _) => closed = true;

        await dialog.SaveCommand.Execute();

        Assert.False(dialog.IsSuccess);
        Assert.False(string.IsNullOrWhiteSpace(dialog.StatusText));
        Assert.False(closed);
        Assert.False(File.Exists(dialog.OverridePath));
    }

    /// <summary>
    /// The licence service refuses in this session, so activating the typed key and starting the
    /// free trial must each leave an error message. The InitialWindowViewModel must stay on the
    /// licence page and never switch to login.
    /// </summary>
    [AvaloniaFact]
    public async Task The_licence_is_refused_and_the_licensing_page_keeps_the_user_there()
    {
        await ShellSession.StartAsync();
        var licence = ShellSession.Services.GetRequiredService<ICryptlexService>();
        licence.Initialize();
        Assert.False(licence.IsLicenseGenuine());

        var initial = new InitialWindowViewModel(true) { IsLoadLogin = false, IsLoadLicense = true };
        var page = ApplicationServiceProvider.CreateInstance<LicensingPageViewModel>(initial);
        page.EnteredLicenseNumber = "AAAA-BBBB-CCCC-DDDD";
        await page.ActivateLicenseCommand.Execute();
        Assert.False(string.IsNullOrEmpty(page.ErrorMessage));

        // The message is cleared first, so the next check proves the trial command set its own
        // message and did not just keep the activation one.
        page.ErrorMessage = string.Empty;
        await page.StartFreeTrialCommand.Execute();
        Assert.False(string.IsNullOrEmpty(page.ErrorMessage));
        Assert.True(initial.IsLoadLicense);
        Assert.False(initial.IsLoadLogin);
    }

    [AvaloniaFact]
    public async Task Sign_in_refuses_a_wrong_password_and_an_empty_field_and_accepts_the_right_one()
    {
        await SignedIn.MasterAsync();
        // A scope of its own: the master page loads in the background through the root scope.
        using var scope = ShellSession.Services.CreateScope();
        // Built from the new scope so that its services are not the root-scope ones the master
        // page is loading with.
        var login = ActivatorUtilities.CreateInstance<LoginPageViewModel>(scope.ServiceProvider);

        login.Username = SignedIn.UserName;
        login.Password = "not-the-password";
        await login.LoginCommand.Execute();
        // A wrong password gets the localized invalid user name or password text. An empty
        // password is stopped by validation instead: HasErrors is set and ErrorMessage stays
        // empty.
        Assert.Equal(LanguageLocalizer.Instance["SignInInvalidUserNameOrPassword"], login.ErrorMessage);

        login.Password = string.Empty;
        await login.LoginCommand.Execute();
        Assert.Equal(string.Empty, login.ErrorMessage);
        Assert.True(login.HasErrors);

        // These read the sign-in SignedIn made: no error on its login, the session user named
        // SignedIn.UserName, and a role and permissions loaded.
        Assert.Equal(string.Empty, SignedIn.Login.ErrorMessage);
        Assert.Equal(SignedIn.UserName, AppSession.CurrentUser.UserName);
        Assert.NotNull(ApplicationLocalDataProvider.CurrentUserRole);
        Assert.NotNull(ApplicationLocalDataProvider.Permissions);
    }

    [AvaloniaFact]
    public async Task The_first_sign_in_changes_the_password_and_refuses_a_mismatch()
    {
        await SignedIn.MasterAsync();
        // SignedIn's sign-in had to change the password, so signing in with NewPassword must now
        // succeed for a user who no longer must change it.
        Assert.True(SignedIn.PasswordChange.Succeeded);
        // A scope of its own: the master page loads in the background through the root scope.
        using var scope = ShellSession.Services.CreateScope();
        var login = await CytaVex.Apps.MVVM.Helpers.LoginHelper.GetLoginResultAsync(
            scope.ServiceProvider.GetRequiredService<LoginService>(), SignedIn.UserName, SignedIn.NewPassword);
        Assert.Equal(LoginStatus.Success, login.Status);
        Assert.False(login.User.MustChangePassword);

        // A second change with two different entries must fail with the localized mismatch text.
        // ChangeCommand takes a window, here a new one that is never shown.
        var again = ApplicationServiceProvider.CreateInstance<ForcedPasswordChangeViewModel>(
            new ForcedPasswordChangeContext(login.User.Id, SignedIn.UserName, SignedIn.NewPassword));
        again.NewPassword = "Another-Password-2026";
        again.ConfirmPassword = "Another-Password-2027";
        await again.ChangeCommand.Execute(new Avalonia.Controls.Window());
        Assert.False(again.Succeeded);
        Assert.Equal(LanguageLocalizer.Instance["PasswordsDoNotMatch"], again.Error);
    }

    [AvaloniaFact]
    public async Task The_menu_starts_on_home_and_holds_only_pages_the_role_may_open()
    {
        var master = await SignedIn.MasterAsync();

        // Pages are the menu items that are not category headers. The first page must be the
        // dashboard and must already be selected.
        var pages = master.MenuItems.Where(item => !item.IsCategoryHeader).ToList();
        Assert.Equal(typeof(DashboardViewModel), pages[0].Type);
        Assert.True(pages[0].IsSelected);
        var granted = ApplicationLocalDataProvider.Permissions.Where(p => p.IsGranted).Select(p => p.Name).ToHashSet();
        // Every module menu contribution except Settings is listed exactly when it needs no
        // permission or the role's granted set holds its permission. For example, a contribution
        // needing a permission that is not granted must have no page in the menu.
        foreach (var contribution in AppBootstrapper.Modules.MenuContributions.Where(c => c.Text != "Settings"))
            Assert.Equal(contribution.RequiredPermission is null || granted.Contains(contribution.RequiredPermission),
                pages.Any(page => page.Type == contribution.PageViewModelType));
        // Each category has one header, also when two categories start at the same order.
        var headers = master.MenuItems.Where(item => item.IsCategoryHeader).Select(item => item.Category).ToList();
        // The distinct count equals the count only when no category appears twice among the
        // headers.
        Assert.Equal(headers.Distinct().Count(), headers.Count);
    }

    [AvaloniaFact]
    public async Task The_dashboard_shows_the_widgets_the_role_may_see_and_skips_a_broken_one()
    {
        var master = await SignedIn.MasterAsync();

        // Three contributions: an allowed one at order 2 with MinHeight 200, one behind a
        // permission no role holds, and one whose view model throws while being built. Single
        // proves that only the first is shown, so the broken widget was skipped rather than
        // failing the whole dashboard. The widget keeps its MinHeight and gets the master page as
        // its screen.
        var dashboard = new DashboardViewModel(master,
        [
            new DashboardContribution { WidgetViewModelType = typeof(TestWidgetViewModel), Order = 2, MinHeight = 200 },
            new DashboardContribution { WidgetViewModelType = typeof(TestWidgetViewModel), Order = 1, RequiredPermission = "Permissions.Nobody.Has.This" },
            new DashboardContribution { WidgetViewModelType = typeof(BrokenWidgetViewModel), Order = 0 },
        ]);

        var widget = Assert.Single(dashboard.Widgets);
        Assert.Same(master, ((TestWidgetViewModel)widget.ViewModel).Screen);
        Assert.Equal(200, widget.MinHeight);
    }

    // The modules' widgets that are built from their services alone, without the host screen.
    [AvaloniaFact]
    public async Task The_dashboard_builds_the_contributed_widgets_that_take_no_screen()
    {
        var master = await SignedIn.MasterAsync();

        var widgets = new DashboardViewModel(master).Widgets.Select(widget => widget.ViewModel.GetType().Name).ToList();

        Assert.Contains("PipelineWidgetViewModel", widgets);
        Assert.Contains("ConstructionProgressWidgetViewModel", widgets);
    }

    [AvaloniaFact]
    public async Task Search_finds_the_home_page()
    {
        var master = await SignedIn.MasterAsync();

        master.SearchVm.SearchText = "Home";
        // Results arrive asynchronously. The loop polls every 100 ms for at most 50 rounds (about
        // 5 s), and the assertion then runs whatever the state.
        for (var wait = 0; wait < 50 && !master.SearchVm.FilteredSearchResults.Any(); wait++)
            await Task.Delay(100);

        Assert.Contains(master.SearchVm.FilteredSearchResults, item => item.PageViewModelType == typeof(DashboardViewModel));
    }

    [AvaloniaFact]
    public async Task A_search_with_nothing_in_the_picked_category_shows_all_its_results()
    {
        var search = (await SignedIn.MasterAsync()).SearchVm;

        // The search for Home brings the Pages chip, which is then picked as the filter. The later
        // search for Honoraires finds Accounting results, so with nothing left under Pages the
        // view must fall back to all results and select the all filter.
        search.SearchText = "Home";
        for (var wait = 0; wait < 50 && !search.Categories.Any(chip => chip.Key == "Pages"); wait++)
            await Task.Delay(100);
        await search.FilterByModuleCommand.Execute("Pages");
        search.SearchText = "Honoraires";
        for (var wait = 0; wait < 50 && !search.Categories.Any(chip => chip.Key == "Accounting"); wait++)
            await Task.Delay(100);

        Assert.True(search.AllFilterSelected);
        Assert.Contains(search.FilteredSearchResults, item => item.Category == "Accounting");
    }

    [AvaloniaFact]
    public async Task Switching_the_company_goes_home_and_reloads_the_role_and_permissions()
    {
        var master = await SignedIn.MasterAsync();
        var companies = ShellSession.Services.GetRequiredService<CytaVex.Company.Services.ICompanyContextService>();
        var company = AppSession.State.CompanyId;
        Assert.NotNull(company);
        // The menu is moved to its last page first, so a return to the dashboard can be seen.
        master.MenuItem = master.MenuItems.Last(item => !item.IsCategoryHeader);

        // The company is cleared and the permissions emptied, then the same company is set again.
        // That must reload the permissions, polled for up to 300 rounds of 100 ms (about 30 s),
        // and bring the menu back to home.
        companies.SetCurrentCompanyId(null);
        ApplicationLocalDataProvider.Permissions = [];
        companies.SetCurrentCompanyId(company);
        for (var wait = 0; wait < 300 && ApplicationLocalDataProvider.Permissions.Count == 0; wait++)
            await Task.Delay(100);

        Assert.NotEmpty(ApplicationLocalDataProvider.Permissions);
        Assert.Equal(typeof(DashboardViewModel), master.MenuItem.Type);
    }

    [AvaloniaFact]
    public async Task Marking_all_notifications_read_is_remembered()
    {
        var master = await SignedIn.MasterAsync();
        // The key holds a fresh GUID, so a key marked read in an earlier test cannot make the
        // check pass.
        var row = new ShellNotificationRow { Notification = new ShellNotification("Cheque due"), Key = "Test:cheque-" + Guid.NewGuid().ToString("N") };
        master.NotificationList = new([row]);

        await master.MarkAllNotificationsReadCommand.Execute();

        Assert.True(row.IsRead);
        Assert.Equal(0, master.UnreadCount);
        // The read service is asked from a new scope, so this proves the read mark was saved and
        // is not only held on the row.
        using var scope = ShellSession.Services.CreateScope();
        var read = await scope.ServiceProvider.GetRequiredService<IShellNotificationReadService>().GetReadAsync([row.Key]);
        Assert.Contains(row.Key, read);
    }

    [AvaloniaFact]
    public void Favourites_and_recents_are_kept_for_the_next_start()
    {
        // A temp file of its own; the second store opened on the same file must read back what the
        // first recorded.
        var file = Path.Combine(Path.GetTempPath(), "sidebar-" + Guid.NewGuid().ToString("N") + ".json");
        var store = new SidebarWorkspaceStore(file);
        var client = new EntityRef("Client", Guid.NewGuid());
        store.Record(client, "Yacine B.");
        store.Record(new EntityRef("Project", Guid.NewGuid()), "Résidence Les Oliviers");
        store.TogglePin(store.Recents.Single(item => item.Id == client.Id));
        store.TogglePagePin("DashboardViewModel", "Home");

        var reopened = new SidebarWorkspaceStore(file);

        // Recents come newest first: the project recorded last, then the client. Favourites keep
        // pin order: the client pinned from recents, then the home page, which is flagged as a
        // page.
        Assert.Equal(["Résidence Les Oliviers", "Yacine B."], reopened.Recents.Select(item => item.Name));
        Assert.Equal(["Yacine B.", "Home"], reopened.Favorites.Select(item => item.Name));
        Assert.True(reopened.Favorites[1].IsPage);
    }

    [AvaloniaFact]
    public async Task The_update_check_reads_the_feed_and_about_opens()
    {
        await ShellSession.StartAsync();
        using var feed = new HttpListener();
        // Random port between 48000 and 48899. Every request gets the same feed: one item of
        // version 0.9.0.
        var port = 48000 + Random.Shared.Next(900);
        feed.Prefixes.Add($"http://localhost:{port}/");
        feed.Start();
        _ = Task.Run(async () =>
        {
            // Answers requests until the listener is stopped. The task is discarded and never
            // awaited.
            while (feed.IsListening)
            {
                var context = await feed.GetContextAsync();
                var body = System.Text.Encoding.UTF8.GetBytes("""
                    <rss xmlns:sparkle="http://www.andymatuschak.org/xml-namespaces/sparkle"><channel>
                    <item><enclosure sparkle:version="0.9.0" url="http://localhost/CytaVex-0.9.0.msi"/></item>
                    </channel></rss>
                    """);
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            }
        });
        AutoUpdateService Service(string url) => new(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string> { ["Updates:AppcastUrl"] = url }).Build()) { CurrentVersion = new Version(1, 0) };

        // Against a current version of 1.0, the feed gives up to date. An empty feed URL gives not
        // configured. Port + 1, which this listener does not serve, gives failed.
        Assert.Equal(AutoUpdateCheckOutcome.UpToDate, await Service($"http://localhost:{port}/appcast.xml").CheckForUpdatesInteractive());
        Assert.Equal(AutoUpdateCheckOutcome.NotConfigured, await Service("").CheckForUpdatesInteractive());
        Assert.Equal(AutoUpdateCheckOutcome.Failed, await Service($"http://localhost:{port + 1}/appcast.xml").CheckForUpdatesInteractive());
        feed.Stop();

        // The about window is only opened, checked as visible and closed.
        var about = new AboutWindow();
        about.Show();
        Assert.True(about.IsVisible);
        about.Close();
    }

    [AvaloniaFact]
    public async Task The_picture_viewer_pages_through_the_pictures_and_closes()
    {
        var master = await SignedIn.MasterAsync();
        // Two 4×4 bitmaps for the viewer to page through.
        var pictures = Enumerable.Range(0, 2)
            .Select(_ => (Bitmap)new WriteableBitmap(new Avalonia.PixelSize(4, 4), new Avalonia.Vector(96, 96), PixelFormat.Bgra8888, AlphaFormat.Premul))
            .ToList();

        // The master page shows the viewer when the shared gallery service opens it. Opened at
        // index 0, it shows the first picture with none behind it. One step forward shows the
        // second with none after it, and closing clears the image.
        PicturesGalleryService.Instance.OpenPicturesInFullScreen(pictures, 0);
        Assert.True(master.IsOpenPictureViewer);
        Assert.Same(pictures[0], master.FullScreenImage);
        Assert.False(master.IsThereBackwardPicture);

        await master.ForwardPictureCommand.Execute();
        Assert.Same(pictures[1], master.FullScreenImage);
        Assert.False(master.IsThereForwardPicture);

        await master.ClosePictureViewerCommand.Execute();
        Assert.False(master.IsOpenPictureViewer);
        Assert.Null(master.FullScreenImage);
    }

    [AvaloniaFact]
    public async Task The_local_api_serves_the_contributions_and_keeps_its_token()
    {
        await SignedIn.MasterAsync();
        using var http = new HttpClient();
        // ShellSession turns the shell's own API on at ApiPort. Its root lists the routes,
        // including clients, and the clients route returns a JSON array.
        var index = await http.GetAsync($"http://localhost:{ShellSession.ApiPort}/");
        Assert.Equal(HttpStatusCode.OK, index.StatusCode);
        Assert.Contains("clients", await index.Content.ReadAsStringAsync());
        Assert.StartsWith("[", await http.GetStringAsync($"http://localhost:{ShellSession.ApiPort}/clients"));

        // A second host on a random port between 49000 and 49899, with two contributions and the
        // token secret, checks the token and the routing apart from the shell's routes.
        var port = 49000 + Random.Shared.Next(900);
        using var host = new LocalApiHost(ShellSession.Services,
        [
            new ApiContribution { Route = "language", Handler = (services, query) => Task.FromResult<object>(new { value = services.GetRequiredService<IConfiguration>()["DefaultLanguage"], echo = query.GetValueOrDefault("q") }) },
            new ApiContribution { Route = "echo", Method = "POST", BodyHandler = (_, body) => Task.FromResult<object>(new { length = body.Length }) },
        ], port, (_, _) => { }, "secret");
        host.Start();

        // Without the bearer token the request gets 401. With it, the GET handler returns the
        // configured DefaultLanguage and echoes the q value. The POST handler gets the body
        // "abcd", so length 4. A GET on the POST-only echo route is not found.
        Assert.Equal(HttpStatusCode.Unauthorized, (await http.GetAsync($"http://localhost:{port}/language")).StatusCode);
        http.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", "secret");
        Assert.Equal("{\"value\":\"fr\",\"echo\":\"x\"}", await http.GetStringAsync($"http://localhost:{port}/language?q=x"));
        var posted = await http.PostAsync($"http://localhost:{port}/echo", new StringContent("abcd"));
        Assert.Equal("{\"length\":4}", await posted.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync($"http://localhost:{port}/echo")).StatusCode);
    }

    [AvaloniaFact]
    public async Task The_backup_scheduler_runs_only_when_enabled_and_survives_a_server_without_backup_history()
    {
        await SignedIn.MasterAsync();
        var settings = AppSettingsManager.Instance.Settings;

        // With auto backup off, the scheduler does nothing and returns null.
        settings.AutoBackupEnabled = false;
        Assert.Null(await AutoBackupScheduler.RunIfDueAsync(DateTime.Now));

        // PostgreSQL has no msdb backup history: the scheduler logs the fault and the session goes on.
        settings.AutoBackupEnabled = true;
        Assert.Null(await AutoBackupScheduler.RunIfDueAsync(DateTime.Now));
        // Turned off again because the settings instance is shared with later tests.
        settings.AutoBackupEnabled = false;
    }
}

/// <summary>
/// A widget view model built with the host screen, which the dashboard test reads back.
/// </summary>
public class TestWidgetViewModel(IScreen screen)
{
    public IScreen Screen { get; } = screen;
}

/// <summary>
/// A widget view model whose constructor always throws, so the dashboard must skip it.
/// </summary>
public class BrokenWidgetViewModel
{
    public BrokenWidgetViewModel(IScreen screen) => throw new InvalidOperationException("no data");
}
