/*
 * Opens the client list and record screens in headless windows, as a user would, and checks that
 * they draw and that their commands run. The cases are the record's delete, the operations tab
 * under the invariant culture, a tagged client in the list, and a picked client whose record opens
 * on the UI thread. ConfirmDialogAsync comes from ClientRecordJobTests and the polling helpers
 * come from ClientJobTests. Windows and sliding panels are closed in finally blocks so later tests
 * start clean.
 */
using System.Globalization;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using CytaVex.Apps.Module.Clients.ViewModels;
using CytaVex.Apps.Module.Clients.Views;
using CytaVex.Apps.Module.Clients.Views.Overview.Tabs;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Cashiers;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Modules.Cashier.ViewModels;
using CytaVex.Projects;
using CytaVex.Projects.Dtos;
using static CytaVex.Modules.Clients.Tests.ClientJobTests;
using static CytaVex.Modules.Clients.Tests.ClientRecordJobTests;

namespace CytaVex.Modules.Clients.Tests;

/// <summary>The client list and record screens drawn in a window, as a user opens them.</summary>
public class ClientScreenMendTests
{
    private static T Service<T>() => ApplicationServiceProvider.CreatePerCallService<T>();

    /// <summary>
    /// tagIds, when given, is passed through as text; the tagged test sends a JSON array of tag
    /// ids.
    /// </summary>
    private static async Task<GetClientDto> NewClientAsync(string lastName, string tagIds = null)
    {
        var created = await Service<IClientAppService>().CreateAsync(new CreateClientDto
        {
            FirstName = "Rym", LastName = lastName, Phone = "0553" + Random.Shared.Next(100000, 999999), TagIds = tagIds,
        });
        return await Service<IClientAppService>().GetClientByIdAsync(created.Id);
    }

    // The record's delete button asks, deletes, and the list drops the client.
    [AvaloniaFact]
    public async Task The_records_delete_asks_and_deletes()
    {
        await MasterAsync();
        // Four hex characters of a Guid make the last name one that the list search below finds
        // exactly once.
        var client = await NewClientAsync("DELREC" + Guid.NewGuid().ToString("N")[..4]);
        var list = await Loaded(ApplicationServiceProvider.CreateInstance<ClientListViewModel>());
        list.SearchText = client.LastName;
        await Until(() => list.ClientList?.Count == 1);
        var overview = await Loaded(ApplicationServiceProvider.CreateInstance<ClientOverviewViewModel>(client));
        await TabsLoaded(overview);
        var window = new Window { Content = new ClientOverviewPage { DataContext = overview, ViewModel = overview }, Width = 1200, Height = 800 };
        window.Show();

        // Dispatcher jobs run so the page is bound before the command starts. The command is
        // turned into a task and not awaited, because it waits on the confirmation dialog.
        Dispatcher.UIThread.RunJobs();
        var deletion = overview.DeleteClientCommand.Execute().ToTask();
        await ConfirmDialogAsync(window);
        await deletion;
        window.Close();
        Assert.Null(await Service<IClientAppService>().GetClientByIdAsync(client.Id));
        // The list still filters on this client's name, so it must end up empty once the deletion
        // reaches it.
        await Until(() => list.ClientList.Count == 0);
    }

    // The "Opérations" tab draws a movement dated on a day up to 12 under a culture other than French.
    [AvaloniaFact]
    public async Task The_operations_tab_draws_its_dates_under_the_invariant_culture()
    {
        await MasterAsync();
        var client = await NewClientAsync("OPS" + Guid.NewGuid().ToString("N")[..4]);
        var project = await Service<IProjectAppService>().CreateAsync(new CreateProjectDto { Name = "Résidence OPS " + Guid.NewGuid().ToString("N")[..6], Blocs = [] });
        var form = ApplicationServiceProvider.CreateInstance<AddCashierViewModel>();
        await Until(() => form.ProjectList is not null);
        form.SelectedTransactionType = TransactionType.In;
        form.SelectedCashierType = CashierType.Cash;
        form.SelectedProject = form.ProjectList!.Single(p => p.Id == project.Id);
        form.SelectedEntityType = CashierEntityType.Client;
        form.SelectedClient = client;
        // The movement is dated 5 March 2025. Day 5 is at most 12, so day and month are both valid
        // months, and the last assert checks the date read back.
        form.SelectedDate = new DateTime(2025, 3, 5);
        form.CashierLocal.Amount = 1200m;
        await form.SaveButtonCommand.Execute();

        var overview = await Loaded(ApplicationServiceProvider.CreateInstance<ClientOverviewViewModel>(client));
        await TabsLoaded(overview);
        var culture = CultureInfo.CurrentCulture;
        // The culture is switched only while the tab draws and is restored in finally, so later
        // tests keep the original.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        try
        {
            var window = new Window { Content = new ClientTransactionsTab { DataContext = overview.TransactionTabVm }, Width = 1000, Height = 600 };
            window.Show();
            Dispatcher.UIThread.RunJobs();
            window.Close();
        }
        finally { CultureInfo.CurrentCulture = culture; }
        Assert.Equal(new DateTime(2025, 3, 5), Assert.Single(overview.TransactionTabVm!.Transactions).Date.Date);
    }

    // The client list page draws a client that has a tag.
    [AvaloniaFact]
    public async Task The_client_list_draws_a_tagged_client()
    {
        await MasterAsync();
        var tag = await Service<ITagAppService>().CreateAsync("VIP-" + Guid.NewGuid().ToString("N")[..6], "#FF0000");
        var name = "TAGGED" + Guid.NewGuid().ToString("N")[..4];
        // TagIds is the JSON text of an array holding this tag's id, made with Newtonsoft.
        await NewClientAsync(name, Newtonsoft.Json.JsonConvert.SerializeObject(new[] { tag.Id }));
        var list = await Loaded(ApplicationServiceProvider.CreateInstance<ClientListViewModel>());
        list.SearchText = name;
        // Polls up to 300 times at 100 ms, about 30 s, until exactly one client row shows exactly
        // one of its first three tags.
        for (var wait = 0; wait < 300 && !(list.ClientList is { Count: 1 } found && found[0].FirstThreeTags?.Count == 1); wait++)
            await Task.Delay(100);
        Assert.Single(Assert.Single(list.ClientList).FirstThreeTags);

        // Drawing passes if Show and RunJobs return without throwing.
        var window = new Window { Content = new ClientListPage { DataContext = list, ViewModel = list }, Width = 1400, Height = 800 };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        window.Close();
    }

    // A client picked in the list opens his record from the UI thread, not from the timer thread of the pick's throttle.
    [AvaloniaFact]
    public async Task A_client_picked_in_the_list_opens_his_record_on_the_ui_thread()
    {
        await MasterAsync();
        var client = await NewClientAsync("PICK" + Guid.NewGuid().ToString("N")[..4]);
        var list = await Loaded(ApplicationServiceProvider.CreateInstance<ClientListViewModel>());
        list.SearchText = client.LastName;
        await Until(() => list.ClientList?.Count == 1);
        var window = new Window { Content = new ClientListPage { DataContext = list, ViewModel = list }, Width = 1400, Height = 800 };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        bool? onUiThread = null;
        // The handler records whether the panel-open event fired on the UI thread, using
        // CheckAccess.
        EventHandler<SlidingContent> opened = (_, _) => onUiThread = Dispatcher.UIThread.CheckAccess();
        SlidingContentService.Instance.OpenSlidingContentEvent += opened;
        try
        {
            // Selecting the row is what triggers opening the record.
            list.SelectedClient = list.ClientList[0];
            await Until(() => onUiThread is not null);
            Assert.True(onUiThread);
        }
        finally
        {
            SlidingContentService.Instance.OpenSlidingContentEvent -= opened;
            // The panel is closed only if it opened, so later tests start without one.
            if (onUiThread is not null) SlidingContentService.Instance.CloseSlidingContent<object>(null);
            window.Close();
        }
    }
}
