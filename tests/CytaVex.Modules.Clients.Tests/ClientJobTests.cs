/*
 * Runs one test per client job through the clients module's view models after signing in. It also
 * provides the shared helpers the other test classes import statically. MasterAsync starts the
 * shell session and signs in, with fixed pauses for the background work. Until polls a condition,
 * Loaded waits for a lazily loaded view model, and TabsLoaded waits for every tab of a client
 * record. NewClientAsync saves a client through the add form and reads it back from the service.
 * The tests cover the list and its filters, the add, edit and delete form, CSV import, the
 * record's tabs, groups, professions and tags, the assistant tools and the local API route.
 */
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using CytaVex.Apps.Module.Clients;
using CytaVex.Apps.Module.Clients.Models;
using CytaVex.Apps.Module.Clients.ViewModels;
using CytaVex.Apps.Module.Clients.Views;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.Startup;
using CytaVex.Apps.Tests;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Modularity;
using Microsoft.Extensions.DependencyInjection;

namespace CytaVex.Modules.Clients.Tests;

/// <summary>One test per client job, through the module's own view models, behind the login.</summary>
public class ClientJobTests
{
    /// <summary>Signs in once the start's background passes have settled.</summary>
    internal static async Task<Apps.ViewModels.Home.MasterPageViewModel> MasterAsync()
    {
        // The session is started before signing in. The fixed delay afterwards gives the start's
        // background passes 3 seconds to settle.
        await ShellSession.StartAsync();
        await Task.Delay(3000);
        var master = await SignedIn.MasterAsync();
        // The master page loads its menu and notices in the background, on the shared context.
        await Task.Delay(2000);
        return master;
    }

    /// <summary>Lets the UI thread run until the condition holds (view models load on it).</summary>
    internal static async Task Until(Func<bool> condition)
    {
        for (var wait = 0; wait < 100 && !condition(); wait++)
            await Task.Delay(50);
        // The condition is checked once more after the loop, so a timeout of about 5 seconds (100
        // waits of 50 ms) fails the test instead of passing silently.
        Assert.True(condition());
    }

    internal static async Task<T> Loaded<T>(T vm) where T : Apps.MVVM.ViewModels.LazyLoadedViewModelBase
    {
        // Returns the same instance, so a call can wrap the creation and be used in one
        // expression.
        await Until(() => vm.IsLoaded);
        return vm;
    }

    /// <summary>The record's own tabs load on their own after the record does.</summary>
    internal static async Task TabsLoaded(ClientOverviewViewModel overview)
    {
        // Every one of the record's seven tab view models must exist, because the null-forgiving
        // access would fail on a missing one.
        foreach (var tab in new Apps.MVVM.ViewModels.LazyLoadedViewModelBase[] { overview.OverviewTabVm!, overview.PropertiesTabVm!,
                     overview.TransactionTabVm!, overview.StatementTabVm!, overview.InvoicesTabVm!, overview.CreditTabVm!, overview.DocumentTabVm! })
            await Loaded(tab);
        // A last short pause, after which each tab can be reloaded alone, as the record test does.
        await Task.Delay(500);
    }

    private static async Task<GetClientDto> NewClientAsync(string first, string last, string phone = "0550000001")
    {
        var vm = await Loaded(ApplicationServiceProvider.CreateInstance<AddClientViewModel>());
        vm.Client.FirstName = first;
        vm.Client.LastName = last;
        vm.Client.Phone = phone;
        // SaveAsync returns false on failure, and Error becomes the assertion's message.
        Assert.True(await vm.SaveAsync(), vm.Error);
        // The client is read back by the Id the form gives it on saving.
        return await ApplicationServiceProvider.CreatePerCallService<IClientAppService>().GetClientByIdAsync(vm.Client.Id);
    }

    [AvaloniaFact]
    public async Task The_menu_opens_the_client_list_which_searches_and_filters_by_group()
    {
        var master = await MasterAsync();
        Assert.Contains(master.MenuItems, item => item.Type == typeof(ClientListViewModel));

        var groups = ApplicationServiceProvider.CreatePerCallService<IGroupAppService>();
        // Six characters of a new GUID keep the group name unique.
        var vip = await groups.CreateAsync("VIP-" + Guid.NewGuid().ToString("N")[..6]);
        var inGroup = await NewClientAsync("Amel", "LISTGROUP");
        // The client is re-read and mapped into the form's model, so saving the form edits this
        // client instead of adding a new one.
        var edit = await ApplicationServiceProvider.CreatePerCallService<IClientAppService>().GetClientByIdAsync(inGroup.Id);
        var form = await Loaded(ApplicationServiceProvider.CreateInstance<AddClientViewModel>(
            Apps.MVVM.Startup.AutoMapperConfiguration.ObjectMapper.Map<ClientsLocal>(edit)));
        form.SelectedGroup = form.Groups.Single(g => g.Dto.Id == vip.Id);
        Assert.True(await form.SaveAsync(), form.Error);
        await NewClientAsync("Bilal", "LISTOTHER");

        var list = await Loaded(ApplicationServiceProvider.CreateInstance<ClientListViewModel>());
        var window = new Window { Content = new ClientListPage { DataContext = list }, Width = 1200, Height = 800 };
        // The window is shown and closed at once. This only checks that the list page builds on
        // the view model.
        window.Show();
        window.Close();
        list.SearchText = "LISTGROUP";
        // Waits up to 4 seconds (40 waits of 100 ms) for the search to drop LISTOTHER. The "!=
        // false" test also keeps waiting while ClientList is still null.
        for (var wait = 0; wait < 40 && list.ClientList?.Any(c => c.LastName == "LISTOTHER") != false; wait++)
            await Task.Delay(100);
        Assert.All(list.ClientList, c => Assert.Contains("LISTGROUP", c.FullName));

        list.SearchText = "";
        // Clearing the search is given time to apply before the group filter runs.
        await Task.Delay(600);
        list.FilterClientVm.SelectedGroup = (await groups.GetAllGroupDto()).Single(g => g.Id == vip.Id);
        await list.FilterClientVm.FilterCommand.Execute(null);
        // Only one filter, the group, is counted as active.
        Assert.Equal(1, list.FilterClientVm.ActiveCount);
        var only = Assert.Single(list.ClientList);
        // Only the client placed in the group remains.
        Assert.Equal(inGroup.Id, only.Dto.Id);
    }

    [AvaloniaFact]
    public async Task A_client_is_added_edited_and_deleted_and_a_form_without_names_stores_nothing()
    {
        await MasterAsync();
        var clients = ApplicationServiceProvider.CreatePerCallService<IClientAppService>();
        var before = await clients.GetClientsCountAsync();

        var empty = await Loaded(ApplicationServiceProvider.CreateInstance<AddClientViewModel>());
        empty.Client.Phone = "0550000002";
        // A form with a phone but no names is refused and reports an error, and the count below
        // shows nothing was stored.
        Assert.False(await empty.SaveAsync());
        Assert.False(string.IsNullOrEmpty(empty.Error));
        Assert.Equal(before, await clients.GetClientsCountAsync());

        var created = await NewClientAsync("Nadia", "EDITME");
        var edit = await Loaded(ApplicationServiceProvider.CreateInstance<AddClientViewModel>(
            Apps.MVVM.Startup.AutoMapperConfiguration.ObjectMapper.Map<ClientsLocal>(created)));
        edit.Client.City = "Oran";
        Assert.True(await edit.SaveAsync(), edit.Error);
        Assert.Equal("Oran", (await clients.GetClientByIdAsync(created.Id)).City);

        var overview = await Loaded(ApplicationServiceProvider.CreateInstance<ClientOverviewViewModel>(await clients.GetClientByIdAsync(created.Id)));
        await TabsLoaded(overview);
        // Answers the delete dialog by running its confirm command and returning it, standing in
        // for the user's click.
        overview.ShowDialogDelete.RegisterHandler(async context =>
        {
            await context.Input.ConfirmCommand.Execute();
            context.SetOutput(context.Input);
        });
        await overview.DeleteClientCommand.Execute();
        // A fresh service finds no client once the delete has run.
        Assert.Null(await ApplicationServiceProvider.CreatePerCallService<IClientAppService>().GetClientByIdAsync(created.Id));
    }

    [AvaloniaFact]
    public async Task A_csv_file_is_previewed_then_only_its_new_rows_are_imported()
    {
        await MasterAsync();
        await NewClientAsync("Karim", "ALREADY", "0550000099");
        var import = ApplicationServiceProvider.CreatePerCallService<CytaVex.Crm.IClientImportAppService>();

        // A semicolon-separated file with a header row and two data rows. The second row repeats
        // the client saved just above.
        var preview = await import.PreviewAsync("Prénom;Nom;Téléphone\nSalim;IMPORTED;0550000100\nKarim;ALREADY;0550000099\n");
        Assert.True(string.IsNullOrEmpty(preview.Problem), preview.Problem);
        // The preview lists both rows, including the one that already exists.
        Assert.Equal(2, preview.Rows.Count);
        var result = await import.ImportAsync(preview.Rows);

        Assert.Empty(result.Failures);
        // Importing creates only the new row, and the existing one is neither created nor counted
        // as a failure.
        Assert.Equal(1, result.Created);
        var found = await ApplicationServiceProvider.CreatePerCallService<IClientAppService>().GetClientsBySearchAsync("IMPORTED");
        Assert.Single(found);
    }

    [AvaloniaFact]
    public async Task A_client_imported_from_a_file_with_a_city_column_keeps_its_city()
    {
        await MasterAsync();
        var import = ApplicationServiceProvider.CreatePerCallService<CytaVex.Crm.IClientImportAppService>();

        // The extra city column is carried through the preview into the import.
        var preview = await import.PreviewAsync("Prénom;Nom;Téléphone;Ville\nNadia;CITYIMPORT;0550000101;Oran\n");
        await import.ImportAsync(preview.Rows);

        var found = await ApplicationServiceProvider.CreatePerCallService<IClientAppService>().GetClientsBySearchAsync("CITYIMPORT");
        Assert.Equal("Oran", Assert.Single(found).City);
    }

    // The 360° record and its tabs, drawn in a window
    [AvaloniaFact]
    public async Task The_client_record_opens_with_its_tabs_and_draws_without_a_xaml_error()
    {
        await MasterAsync();
        var created = await NewClientAsync("Yacine", "RECORD");
        var dto = await ApplicationServiceProvider.CreatePerCallService<IClientAppService>().GetClientByIdAsync(created.Id);
        var overview = await Loaded(ApplicationServiceProvider.CreateInstance<ClientOverviewViewModel>(dto));

        Assert.Null(overview.LoadErrorText);
        Assert.Equal(created.Id, overview.Id);
        Assert.NotNull(overview.StatementTabVm);
        await TabsLoaded(overview);
        // Each tab reloads on its own (the tabs' first loads run together on the shared context).
        await overview.StatementTabVm!.InitializeAsync();
        Assert.False(overview.StatementTabVm.HasProperties);
        Assert.Null(overview.StatementTabVm.LoadErrorText);
        await overview.InvoicesTabVm!.InitializeAsync();
        Assert.Null(overview.InvoicesTabVm.LoadErrorText);
        await overview.DocumentTabVm!.InitializeAsync();
        Assert.Null(overview.DocumentTabVm.LoadErrorText);

        var window = new Window { Content = new ClientOverviewPage { DataContext = overview, ViewModel = overview }, Width = 1200, Height = 800 };
        window.Show();
        // Switching to the schedule tab with the window shown checks that it draws too.
        overview.TabStrip.SelectedKey = "Schedule";
        Avalonia.Threading.Dispatcher.UIThread.RunJobs();
        window.Close();
    }

    [AvaloniaFact]
    public async Task Groups_professions_and_tags_are_kept_from_the_client_form_and_a_duplicate_name_is_refused()
    {
        await MasterAsync();
        var form = await Loaded(ApplicationServiceProvider.CreateInstance<AddClientViewModel>());
        var name = "Famille-" + Guid.NewGuid().ToString("N")[..6];

        await form.OpenAddContactGroupViewCommand.Execute();
        form.AddEditContactGroupVm.Name = name;
        await form.AddEditContactGroupVm.SaveCommand.Execute();
        // A successful save closes the group panel. The new group then reaches the form's list on
        // its own, hence the wait.
        Assert.False(form.IsOpenAddEditContactGroupView);
        await Until(() => form.Groups.Any(g => g.Name == name));

        await form.OpenAddContactGroupViewCommand.Execute();
        form.AddEditContactGroupVm.Name = name;
        await form.AddEditContactGroupVm.SaveCommand.Execute();
        // Saving the same name again is refused: the panel flags the duplicate and stays open.
        Assert.True(form.AddEditContactGroupVm.IsNameAlreadyExist);
        Assert.True(form.IsOpenAddEditContactGroupView);

        await form.OpenAddProfessionViewCommand.Execute();
        form.AddEditProfessionVm.Name = "Notaire-" + name;
        await form.AddEditProfessionVm.SaveCommand.Execute();
        await Until(() => form.Professions.Any(p => p.Name == "Notaire-" + name));

        await form.OpenAddTagViewCommand.Execute();
        form.AddEditTagVm.Name = "VIP-" + name;
        form.AddEditTagVm.SelectedTagColor = Avalonia.Media.Colors.Red;
        await form.AddEditTagVm.SaveCommand.Execute();
        await Until(() => form.Tags.Any(t => t.Name == "VIP-" + name));
        var tag = Assert.Single(form.Tags, t => t.Name == "VIP-" + name);
        tag.IsSelected = true;
        // Selecting a tag does not update the count by itself, so the selection handler is called
        // before checking it.
        await form.TagsSelectionCountChanged();
        Assert.Equal(1, form.SelectedTagsCount);
    }

    [AvaloniaFact]
    public async Task A_group_and_a_tag_renamed_keep_their_stored_rows()
    {
        await MasterAsync();
        var groups = ApplicationServiceProvider.CreatePerCallService<IGroupAppService>();
        var tags = ApplicationServiceProvider.CreatePerCallService<ITagAppService>();
        var name = "Renommé-" + Guid.NewGuid().ToString("N")[..6];
        var group = await groups.CreateAsync(name);
        var tag = await tags.CreateAsync(name, "#FF0000");

        // Renaming takes both the current name and the new one. The tag update also changes its
        // color.
        await groups.UpdateAsync(group.Id, name, name + "-bis");
        await tags.UpdateAsync(tag.Id, name, name + "-bis", "#00FF00");

        // Fresh services read the rows again, so the check sees the stored rename rather than an
        // object still held.
        Assert.Equal(name + "-bis", (await ApplicationServiceProvider.CreatePerCallService<IGroupAppService>().GetAsync(group.Id)).Name);
        Assert.Equal("#00FF00", (await ApplicationServiceProvider.CreatePerCallService<ITagAppService>().GetAsync(tag.Id)).Color);
    }

    [AvaloniaFact]
    public async Task The_assistant_finds_a_client_and_asks_for_what_a_new_card_lacks()
    {
        await MasterAsync();
        await NewClientAsync("Sofiane", "ASSISTANT", "0550000123");
        // The tools receive factories rather than services and are indexed by their names.
        var tools = ClientsAiTools.Build(
            () => ApplicationServiceProvider.CreatePerCallService<IClientAppService>(),
            () => ApplicationServiceProvider.CreatePerCallService<IClientStatementService>()).ToDictionary(t => t.Name);

        var found = await tools["chercher_client"].ExecuteAsync(new Dictionary<string, string> { ["parametres"] = "ASSISTANT" });
        Assert.Contains(found.Rows, row => row.Contains("0550000123"));

        var balance = await tools["solde_client"].ExecuteAsync(new Dictionary<string, string> { ["parametres"] = "ASSISTANT" });
        Assert.Contains(balance.Rows, row => row.Contains("Total"));

        // A name alone is not enough to propose a new client. The tool asks for more detail and
        // proposes no action.
        var proposal = await tools["proposer_client"].ExecuteAsync(new Dictionary<string, string> { ["parametres"] = "Lina BENALI" });
        Assert.True(proposal.NeedsMorePrecision);
        Assert.Null(proposal.Action);
    }

    [AvaloniaFact]
    public async Task The_local_api_lists_the_clients_with_id_name_and_phone()
    {
        await MasterAsync();
        var created = await NewClientAsync("Rania", "APILIST", "0550000456");
        // The module's contributions must hold exactly one route named "clients".
        var route = AppBootstrapper.Modules.ApiContributions.Single(c => c.Route == "clients");

        var result = await route.Handler!(ShellSession.Services, new Dictionary<string, string>());

        // The handler's result is serialized to JSON, so the checks only need the client's Id and
        // phone to appear in the text.
        var json = System.Text.Json.JsonSerializer.Serialize(result);
        Assert.Contains(created.Id.ToString(), json);
        Assert.Contains("0550000456", json);
    }
}
