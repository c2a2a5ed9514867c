/*
 * Runs each CRM job the way a signed-in user would. It builds view models through the
 * dependency-injection container, drives their commands, and then reads the outcome back through
 * the application services instead of trusting the screen. Shared helpers at the top create a view
 * model on its own scope, find a free port, wait for a screen's first load, and seed a client by
 * lead capture or a deal through the deal editor. The other test classes import these helpers
 * statically. Every test first calls SignedIn.MasterAsync, and names its data with GUID fragments
 * so repeated runs against the same database don't collide.
 */
using System.Net.Http;
using System.Reactive.Linq;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using CytaVex.Apps.Module.Crm;
using CytaVex.Apps.Module.Crm.ViewModels;
using CytaVex.Apps.Module.Crm.Views;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.Startup;
using CytaVex.Clients;
using CytaVex.Crm;
using CytaVex.Crm.Dtos;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.Apps.Tests;

/// <summary>One test per CRM job, through the module's view models and services as the program joins them.</summary>
public class CrmJobTests
{
    /// <summary>
    /// A view model as the program creates it, but on a database context of its own: the shell's
    /// background reloads use the root one at the same time.
    /// </summary>
    internal static T Create<T>(params object[] args) =>
        ActivatorUtilities.CreateInstance<T>(ApplicationServiceProvider.CreateScope().ServiceProvider, args);

    /// <summary>A port no connection holds, for the stand-in mail server: a random one may be in use on a busy machine.</summary>
    internal static int FreePort()
    {
        // Asking for port 0 lets the operating system pick an unused loopback port.
        var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        // LocalEndpoint is read after Start, because only then does it carry the port actually
        // assigned; the listener is then stopped so the SMTP server can bind that port.
        var port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>A screen after the first load it starts by itself (BeginLoading).</summary>
    internal static async Task<T> LoadedAsync<T>(T screen) where T : LazyLoadedViewModelBase
    {
        // Polls every 50 ms for at most 100 rounds, about five seconds, and then fails through the
        // assertion below instead of hanging.
        for (var wait = 0; wait < 100 && !screen.IsLoaded; wait++)
            await Task.Delay(50);
        Assert.True(screen.IsLoaded);
        // A load counts only if it left no LoadErrorText; that text becomes the failure message.
        Assert.True(string.IsNullOrEmpty(screen.LoadErrorText), screen.LoadErrorText);
        return screen;
    }

    /// <summary>
    /// Creates the client through lead intake, the path an incoming enquiry takes, and returns the
    /// client id that the capture reports.
    /// </summary>
    private static async Task<Guid> NewClientAsync(string firstName)
    {
        // Random.Next excludes its upper bound, so the phone number is "05" followed by 10000000
        // to 99999998, always ten digits, for example 0512345678.
        var lead = await ApplicationServiceProvider.CreatePerCallService<ILeadIntakeAppService>().CaptureAsync(new IncomingLeadDto
        {
            FirstName = firstName,
            LastName = "Test",
            Phone = "05" + Random.Shared.Next(10000000, 99999999),
            Email = firstName.ToLowerInvariant() + Guid.NewGuid().ToString("N")[..6] + "@example.test",
        });
        return lead.ClientId;
    }

    /// <summary>
    /// Each deal gets a client of its own, so GetForClientAsync returns exactly the one deal that
    /// Single expects.
    /// </summary>
    private static async Task<DealDto> NewDealAsync(string title)
    {
        var clientId = await NewClientAsync("Deal" + title);
        var editor = Create<AddEditDealViewModel>(new DealEditorContext(null, clientId));
        await LoadedAsync(editor);
        editor.EditTitle = title;
        editor.EditAmount = 150000m;
        // An empty ValidationMessage shows that the title and amount pass the editor's checks
        // before saving.
        Assert.Empty(editor.ValidationMessage);
        await editor.SaveCommand.Execute();
        Assert.Empty(editor.EditorError);
        return (await ApplicationServiceProvider.CreatePerCallService<IDealAppService>().GetForClientAsync(clientId)).Single();
    }

    // The board and the dashboard widget count the deals by stage.
    [AvaloniaFact]
    public async Task The_pipeline_board_and_widget_count_the_open_deals()
    {
        await SignedIn.MasterAsync();
        var deal = await NewDealAsync("Villa " + Guid.NewGuid().ToString("N")[..5]);

        var board = Create<DealsViewModel>();
        await LoadedAsync(board);
        Assert.Contains(board.Deals, row => row.Dto.Id == deal.Id);
        // The check is at least one because the shared database may already hold deals in that
        // stage from earlier tests.
        Assert.True(board.Pipeline.Single(c => c.Dto.Stage == deal.Stage).Count >= 1);

        var widget = Create<PipelineWidgetViewModel>();
        await LoadedAsync(widget);
        Assert.True(widget.HasDeals);
        Assert.True(widget.OpenCount >= 1);
    }

    // An export whose file cannot be written shows why, and the program carries on.
    [AvaloniaFact]
    public async Task A_deals_export_to_a_folder_that_no_longer_exists_shows_the_error()
    {
        await SignedIn.MasterAsync();
        await NewDealAsync("Export " + Guid.NewGuid().ToString("N")[..5]);
        var board = await LoadedAsync(Create<DealsViewModel>());
        // The random folder under the temp path is never created, so writing deals.csv there has
        // to fail.
        var gone = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "deals.csv");
        await SupplierMoreJobTests.OnDesktopAsync(gone, async () => await board.ExportCommand.Execute());
        Assert.True(board.IsShowSaveError);
    }

    // A deal needs a title; moving it to Lost keeps the reason.
    [AvaloniaFact]
    public async Task A_deal_is_refused_without_a_title_and_moves_to_lost_with_its_reason()
    {
        await SignedIn.MasterAsync();
        var clientId = await NewClientAsync("Untitled");
        var editor = Create<AddEditDealViewModel>(new DealEditorContext(null, clientId));
        await LoadedAsync(editor);
        editor.EditTitle = "";
        await editor.SaveCommand.Execute();
        Assert.True(editor.HasValidationMessage);
        // No deal stored for this client shows the empty title was refused before anything was
        // saved.
        Assert.Empty(await ApplicationServiceProvider.CreatePerCallService<IDealAppService>().GetForClientAsync(clientId));

        var deal = await NewDealAsync("Flat " + Guid.NewGuid().ToString("N")[..5]);
        // The deal DTO is handed to the dialog's constructor as an extra argument through
        // ActivatorUtilities.
        var move = Create<MoveDealStageViewModel>(deal);
        move.SelectedStage = move.Stages.Single(s => s.Value == DealStage.Lost);
        move.SelectedLossReason = move.LossReasons.Single(r => r.Value == LossReason.Financing);
        await move.ConfirmCommand.Execute();

        var moved = await ApplicationServiceProvider.CreatePerCallService<IDealAppService>().GetAsync(deal.Id);
        Assert.Equal(DealStage.Lost, moved.Stage);
        Assert.Equal(LossReason.Financing, moved.LossReason);
    }

    // The composer logs an activity on the party's timeline; Lost asks for a reason first.
    [AvaloniaFact]
    public async Task The_party_timeline_shows_a_logged_call_and_lost_waits_for_a_reason()
    {
        await SignedIn.MasterAsync();
        var party = PartyRef.Client(await NewClientAsync("Timeline"));
        // The host returns the view model behind an interface; the cast reaches the composer,
        // stage and loss-reason members used below.
        var activity = (PartyActivityViewModel)ApplicationServiceProvider.ResolveService<IPartyActivityHost>().CreateActivityViewModel(party);
        await LoadedAsync(activity);

        activity.ComposerType = InteractionType.Call;
        activity.ComposerSubject = "Asked for the price list";
        await activity.LogInteractionCommand.Execute();
        Assert.True(string.IsNullOrEmpty(activity.SaveErrorText), activity.SaveErrorText);
        Assert.Contains(activity.Days.SelectMany(d => d.Entries), e => e.Subject == "Asked for the price list");

        var interactions = ApplicationServiceProvider.CreatePerCallService<IPartyInteractionAppService>();
        // Stage values are ints, so the ClientStatus member is cast to compare with them.
        var lost = activity.Stages.Single(s => s.Value == (int)ClientStatus.Lost);
        await activity.ChangeStatusCommand.Execute(lost);
        Assert.True(activity.IsLossReasonOpen);
        // Choosing Lost only opens the reason prompt; the stored status stays unchanged until
        // ConfirmLossCommand runs.
        Assert.NotEqual((int)ClientStatus.Lost, await interactions.GetStatusAsync(party));

        activity.SelectedLossReason = activity.LossReasons.First();
        await activity.ConfirmLossCommand.Execute();
        Assert.Equal((int)ClientStatus.Lost, await interactions.GetStatusAsync(party));
    }

    // POST /leads on the local API creates the client; an empty body is refused.
    [AvaloniaFact]
    public async Task The_leads_endpoint_captures_an_enquiry_and_refuses_an_empty_body()
    {
        await SignedIn.MasterAsync();
        using var http = new HttpClient();
        var url = $"http://localhost:{ShellSession.ApiPort}/leads";

        // Only the reply text is checked for "error"; the HTTP status code is not looked at.
        var empty = await (await http.PostAsync(url, new StringContent(""))).Content.ReadAsStringAsync();
        Assert.Contains("error", empty);

        var email = "lead" + Guid.NewGuid().ToString("N")[..6] + "@example.test";
        // The JSON is written by hand with camelCase keys; the clientId from the reply is then
        // used to read the stored client back.
        var posted = await http.PostAsync(url, new StringContent(
            $"{{\"firstName\":\"Nadia\",\"lastName\":\"Benali\",\"email\":\"{email}\",\"phone\":\"0550123456\"}}"));
        using var answer = JsonDocument.Parse(await posted.Content.ReadAsStringAsync());
        var clientId = answer.RootElement.GetProperty("clientId").GetGuid();
        var client = await ApplicationServiceProvider.CreatePerCallService<IClientAppService>().GetClientByIdAsync(clientId);
        Assert.Equal(email, client.Email);
    }

    // A segment needs a name; a named one is saved.
    [AvaloniaFact]
    public async Task A_segment_is_saved_under_its_name_and_refused_without_one()
    {
        await SignedIn.MasterAsync();
        var filter = new SegmentFilterDto { Status = ClientStatus.New };
        var dialog = Create<SaveSegmentViewModel>(new SaveSegmentContext(filter));
        // With no name, Saved stays null and EditorError carries the reason.
        await dialog.SaveCommand.Execute();
        Assert.Null(dialog.Saved);
        Assert.NotEmpty(dialog.EditorError);

        dialog.Name = "New leads " + Guid.NewGuid().ToString("N")[..5];
        await dialog.SaveCommand.Execute();
        // Reading the segment back from the service shows that both the name and the filter's
        // status were stored.
        var saved = await ApplicationServiceProvider.CreatePerCallService<IClientSegmentService>().GetAsync(dialog.Saved!.Id);
        Assert.Equal(dialog.Name, saved.Name);
        Assert.Equal(ClientStatus.New, saved.Filter.Status);
    }

    /// <summary>The segment screen with the user answering yes to its confirmation dialog.</summary>
    public sealed class ConfirmingSegmentsViewModel(ICrmSegmentationAppService segments, IClientSegmentService savedSegments,
        CytaVex.Clients.ITagAppService tags, CytaVex.Users.IUserAppService users, CytaVex.Clients.IGroupAppService groups,
        CytaVex.Clients.IProfessionAppService professions, CytaVex.Projects.IProjectAppService projects,
        IClientBulkActionAppService bulk, CytaVex.Modularity.IEntityUi entityUi)
        : ClientSegmentsViewModel(segments, savedSegments, tags, users, groups, professions, projects, bulk, entityUi)
    {
        /// <summary>
        /// Always answering yes, without showing a dialog, lets the bulk command go ahead in a
        /// headless run.
        /// </summary>
        protected override Task<bool> AskBeforeRunningAsync(string question, CytaVex.Apps.MVVM.Controls.ViewModels.ConfirmationNature nature) => Task.FromResult(true);
    }

    // A client found in the segment preview moves stage in bulk.
    [AvaloniaFact]
    public async Task A_bulk_status_change_moves_the_selected_client()
    {
        await SignedIn.MasterAsync();
        var name = "Bulk" + Guid.NewGuid().ToString("N")[..6];
        var clientId = await NewClientAsync(name);
        var segments = await LoadedAsync(Create<ConfirmingSegmentsViewModel>());
        // After a refresh the search filters the preview asynchronously, so the loop waits until
        // exactly one member shows; the unique name makes that the new client.
        await segments.RefreshCommand.Execute();
        segments.SearchText = name;
        for (var wait = 0; wait < 100 && segments.Members.Count != 1; wait++)
            await Task.Delay(50);
        var member = Assert.Single(segments.Members);
        member.IsSelected = true;
        segments.BulkStatus = ClientStatus.Qualified;
        await segments.BulkStatusCommand.Execute();

        var status = await ApplicationServiceProvider.CreatePerCallService<IPartyInteractionAppService>().GetStatusAsync(PartyRef.Client(clientId));
        Assert.Equal((int)ClientStatus.Qualified, status);
    }

    // The module's contributions reach the program: menu pages, widgets and the record sections.
    [AvaloniaFact]
    public async Task The_crm_module_contributes_its_pages_and_the_deal_board_opens_in_a_window()
    {
        var master = await SignedIn.MasterAsync();
        // The deal board must be among the master's menu items, and the pipeline widget among the
        // dashboard contributions.
        Assert.Contains(master.MenuItems, item => item.Type == typeof(DealsViewModel));
        Assert.Contains(AppBootstrapper.Modules.DashboardContributions, c => c.WidgetViewModelType == typeof(PipelineWidgetViewModel));

        var board = Create<DealsViewModel>();
        // Showing the real page in a window makes its bindings run while the board loads.
        var window = new Window { Content = new DealsPage { DataContext = board, ViewModel = board } };
        window.Show();
        await LoadedAsync(board);
        window.Close();

        var party = PartyRef.Client(await NewClientAsync("View"));
        var activity = ApplicationServiceProvider.ResolveService<IPartyActivityHost>().CreateActivityViewModel(party);
        var view = new Window { Content = new PartyActivityView { DataContext = activity } };
        view.Show();
        await LoadedAsync((PartyActivityViewModel)activity);
        view.Close();
    }

    // The client record's CRM sections list the client's deals and search its matches.
    [AvaloniaFact]
    public async Task The_client_record_sections_show_its_deals_and_the_matching_search()
    {
        await SignedIn.MasterAsync();
        var deal = await NewDealAsync("House " + Guid.NewGuid().ToString("N")[..5]);
        var host = ApplicationServiceProvider.ResolveService<IPartyActivityHost>();

        // The new deal's client has only this deal, so the section must list exactly one row.
        var deals = await LoadedAsync((ClientDealsViewModel)host.CreateClientDealsViewModel(deal.ClientId));
        Assert.Equal(deal.Id, Assert.Single(deals.Deals).Dto.Id);

        var matching = await LoadedAsync((ClientMatchingViewModel)host.CreateMatchingViewModel(deal.ClientId));
        // The first matching scope has no project, and at least one scope searches listings.
        Assert.Null(matching.Scopes[0].ProjectId);
        Assert.Contains(matching.Scopes, s => s.IsListings);
    }

    // A follow-up needs a party; a saved one enters the queue and leaves it once done.
    [AvaloniaFact]
    public async Task A_follow_up_joins_the_queue_and_completing_it_closes_it()
    {
        await SignedIn.MasterAsync();
        var clientId = await NewClientAsync("Follow");
        var editor = await LoadedAsync(Create<AddEditFollowUpViewModel>());
        // Saving an editor with no party chosen must produce a validation message.
        await editor.SaveCommand.Execute();
        Assert.True(editor.HasValidationMessage);

        // The party list fills asynchronously, so the loop waits until the new client appears in
        // it.
        for (var wait = 0; wait < 100 && editor.Parties.All(p => p.Id != clientId); wait++)
            await Task.Delay(50);
        editor.EditParty = editor.Parties.Single(p => p.Id == clientId);
        editor.EditDueDate = DateTime.Today;
        editor.EditNote = "Send the floor plans";
        await editor.SaveCommand.Execute();

        var queue = await LoadedAsync(Create<FollowUpTasksViewModel>());
        var row = queue.Tasks.Single(t => t.Dto.PartyId == clientId && t.Dto.Note == "Send the floor plans");
        await queue.CompleteCommand.Execute(row);
        var done = await ApplicationServiceProvider.CreatePerCallService<IPartyInteractionAppService>().GetFollowUpAsync(row.Dto.InteractionId);
        // The ! asserts that a follow-up came back; IsCompleted shows that CompleteCommand closed
        // it.
        Assert.True(done!.IsCompleted);
    }

    // The reports page loads its figures and draws them in a window.
    [AvaloniaFact]
    public async Task The_crm_reports_load_and_the_page_draws()
    {
        await SignedIn.MasterAsync();
        await NewDealAsync("Report " + Guid.NewGuid().ToString("N")[..5]);
        var reports = Create<CrmReportsViewModel>();
        var window = new Window { Content = new CrmReportsPage { DataContext = reports, ViewModel = reports } };
        window.Show();
        await LoadedAsync(reports);
        Assert.NotEmpty(reports.Stages);
        Assert.True(reports.HasSources);
        window.Close();
    }

    // Two clients of the same name form one duplicate group.
    [AvaloniaFact]
    public async Task Two_clients_of_the_same_name_are_found_as_duplicates()
    {
        await SignedIn.MasterAsync();
        var name = "Dup" + Guid.NewGuid().ToString("N")[..6];
        var first = await NewClientAsync(name);
        var second = await NewClientAsync(name);
        var screen = await LoadedAsync(Create<ClientDuplicatesViewModel>());
        // NewClientAsync gives both clients the same first name and the last name "Test" but
        // different e-mails, so one group must hold both ids.
        Assert.Contains(screen.Groups, g => g.Candidates.Any(c => c.Dto.ClientId == first) && g.Candidates.Any(c => c.Dto.ClientId == second));
    }

    // The assistant reads the pipeline; the daily sweep scores nothing while scoring is off.
    [AvaloniaFact]
    public async Task The_assistant_reads_the_pipeline_and_the_sweep_waits_for_scoring_to_be_on()
    {
        await SignedIn.MasterAsync();
        await NewDealAsync("Scored " + Guid.NewGuid().ToString("N")[..5]);
        var tool = AppBootstrapper.Modules.Modules.OfType<CrmModule>().Single().GetAiTools().Single(t => t.Name == "pipeline_affaires");
        // The tool is called with no arguments and must still return rows, at least the deal
        // seeded above.
        var answer = await tool.ExecuteAsync(new Dictionary<string, string>());
        Assert.NotEmpty(answer.Rows);

        var (scored, skipped) = await ApplicationServiceProvider.CreatePerCallService<ILeadScoringService>().SweepAsync();
        // A result of (0, 0) means nothing was scored or skipped, which is what the sweep must
        // report while scoring is off.
        Assert.Equal((0, 0), (scored, skipped));
    }

    // Every page the CRM and supplier modules put in the menu opens from the program's view registry
    // (a markup or binding error fails here).
    [AvaloniaFact]
    public async Task Every_crm_and_supplier_menu_page_opens_in_a_window()
    {
        var master = await SignedIn.MasterAsync();
        var pages = AppBootstrapper.Modules.MenuContributions
            .Where(c => c.PageViewModelType.Namespace!.StartsWith("CytaVex.Apps.Module.Crm") || c.PageViewModelType.Namespace!.StartsWith("CytaVex.Apps.Module.Suppliers"))
            .Select(c => c.PageViewModelType).ToList();
        // The two modules must put exactly seven pages in the menu; adding or removing one changes
        // this number.
        Assert.Equal(7, pages.Count);
        foreach (var type in pages)
        {
            // Each page gets a fresh scope, and the master is passed as an extra argument for
            // constructors that take it.
            var page = (LazyLoadedViewModelBase)ActivatorUtilities.CreateInstance(ApplicationServiceProvider.CreateScope().ServiceProvider, type, master);
            // The program's view registry must give back a Control for each page type, or the test
            // fails here.
            var view = Assert.IsAssignableFrom<Control>(AppBootstrapper.Views.TryCreateViewFor(type));
            view.DataContext = page;
            var window = new Window { Content = view };
            window.Show();
            for (var wait = 0; wait < 100 && !page.IsLoaded; wait++)
                await Task.Delay(50);
            // The type name is the failure message, so a page that never loads is named in the
            // report.
            Assert.True(page.IsLoaded, type.Name);
            window.Close();
        }
    }

    // A campaign is refused while no verified SMTP server is set, and goes out once the
    // settings point at the SMTP stand-in on this machine.
    [AvaloniaFact]
    public async Task A_campaign_waits_for_a_verified_smtp_server_and_then_reaches_its_recipients()
    {
        await SignedIn.MasterAsync();
        await NewClientAsync("Mailing");
        var target = new SegmentFilterDto { Source = ClientSource.Website };

        // This first editor expects the SMTP settings to be unverified; the other mail tests save
        // their earlier settings back in finally for that reason.
        var first = await LoadedAsync(Create<AddEditCampaignViewModel>(new CampaignEditorContext(null, target)));
        first.Name = first.Subject = "Open day " + Guid.NewGuid().ToString("N")[..5];
        first.Body = "Hello {{contact.firstName}}";
        await first.SaveAndSendCommand.Execute();
        Assert.True(first.HasError);

        var port = FreePort();
        using var smtp = netDumbster.smtp.SimpleSmtpServer.Start(port);
        var settings = ApplicationServiceProvider.CreatePerCallService<ISmtpSettingsAppService>();
        await settings.SaveAsync(new SmtpSettingsDto { Host = "localhost", Port = port, Security = CytaVex.Security.SmtpSecurity.None, FromAddress = "agency@example.test" });
        // The test mail verifies the server and is also the first mail it receives.
        await settings.SendTestAsync("office@example.test");

        var second = await LoadedAsync(Create<AddEditCampaignViewModel>(new CampaignEditorContext(null, target)));
        second.Name = second.Subject = "Open day " + Guid.NewGuid().ToString("N")[..5];
        second.Body = "Hello {{contact.firstName}}";
        await second.SaveAndSendCommand.Execute();
        Assert.False(second.HasError, second.EditorError);

        var campaign = (await ApplicationServiceProvider.CreatePerCallService<ICampaignAppService>().GetAllAsync()).Single(c => c.Name == second.Name);
        Assert.True(campaign.SentCount >= 1);
        Assert.Equal(0, campaign.FailedCount);
        // The server holds the test mail plus one mail per sent recipient; for example, three sent
        // gives four received.
        Assert.Equal(1 + campaign.SentCount, smtp.ReceivedEmailCount);
    }
}
