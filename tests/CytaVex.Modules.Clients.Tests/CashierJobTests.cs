/*
 * These tests drive the cash register module end to end through its view models and pages, in
 * Avalonia headless tests, each test starting with MasterAsync. Three internal static helpers do
 * the shared work, and the screen tests import them as well: NewProjectAsync creates a project,
 * RecordAsync fills and saves the new movement form, and MovementsAsync reads movements back by
 * comment. Each test stamps its movements, cashier names or clients with a random tag, so it can
 * find its own records among those other tests leave in the same store. Pages are shown briefly in
 * a window so their bindings run against the loaded view models.
 */
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.Startup;
using CytaVex.Cashiers;
using CytaVex.Cashiers.Dtos;
using CytaVex.Modules.Cashier.Models;
using CytaVex.Modules.Cashier.ViewModels;
using CytaVex.Modules.Cashier.Views;
using CytaVex.Projects;
using CytaVex.Projects.Dtos;
using static CytaVex.Modules.Clients.Tests.ClientJobTests;

namespace CytaVex.Modules.Clients.Tests;

/// <summary>One test per cash register job, through the module's view models, behind the login.</summary>
public class CashierJobTests
{
    /// <summary>
    /// The name takes six hex characters of a fresh Guid, so every call creates a project with its
    /// own name, and the project has no blocs.
    /// </summary>
    internal static async Task<GetProjectDto> NewProjectAsync() =>
        await ApplicationServiceProvider.CreatePerCallService<IProjectAppService>()
            .CreateAsync(new CreateProjectDto { Name = "Résidence " + Guid.NewGuid().ToString("N")[..6], Blocs = [] });

    /// <summary>Records a movement through the form, as "+" does, on the date the form opens with.</summary>
    internal static async Task<AddCashierViewModel> RecordAsync(TransactionType type, decimal amount, Guid projectId, string comment)
    {
        // The form loads its project list after construction, so the test waits for ProjectList
        // first; Single then throws if the new project is missing from it.
        var form = ApplicationServiceProvider.CreateInstance<AddCashierViewModel>();
        await Until(() => form.ProjectList is not null);
        form.SelectedTransactionType = type;
        // The movement is always cash, and its date is left as the form sets it; the screen tests
        // check that this date is today.
        form.SelectedCashierType = CashierType.Cash;
        form.SelectedProject = form.ProjectList!.Single(p => p.Id == projectId);
        form.CashierLocal.Amount = amount;
        form.CashierLocal.Comment = comment;
        // The form is returned after saving so a caller can inspect it; the stored movement itself
        // is read back with MovementsAsync.
        await form.SaveButtonCommand.Execute();
        return form;
    }

    /// <summary>
    /// This reads every movement unpaged, up to 1000 rows, then keeps only those whose comment
    /// equals the tag. A unique tag therefore yields exactly the movements recorded under it.
    /// </summary>
    internal static async Task<List<GetCashierDto>> MovementsAsync(string comment) =>
        (await ApplicationServiceProvider.CreatePerCallService<ICashierAppService>()
            .GetCashiersAsync(new PagedCashierResultRequestDto { IsPageResult = false, MaxResultCount = 1000 }))
        .Items.Where(c => c.Comment == comment).ToList();

    // A movement is recorded; without an amount nothing is stored
    [AvaloniaFact]
    public async Task A_movement_is_recorded_from_the_form_and_one_without_amount_is_refused()
    {
        await MasterAsync();
        var project = await NewProjectAsync();
        var tag = "CA2-" + Guid.NewGuid().ToString("N")[..6];

        // A zero amount goes through the same save as a real one. The empty result shows nothing
        // was stored, and the later single row under the same tag confirms the refusal left no
        // trace.
        await RecordAsync(TransactionType.In, 0m, project.Id, tag);
        Assert.Empty(await MovementsAsync(tag));

        await RecordAsync(TransactionType.In, 1500m, project.Id, tag);
        var stored = Assert.Single(await MovementsAsync(tag));
        Assert.Equal(1500m, stored.Amount);
        Assert.Equal(TransactionType.In, stored.TransactionType);
    }

    // The menu opens the list, which filters by date and type and totals what it keeps
    [AvaloniaFact]
    public async Task The_menu_opens_the_cash_register_which_filters_and_totals_its_movements()
    {
        // The result of MasterAsync is used for its MenuItems, and one of them must target
        // CashierViewModel.
        var master = await MasterAsync();
        Assert.Contains(master.MenuItems, item => item.Type == typeof(CashierViewModel));
        var project = await NewProjectAsync();
        var tag = "CA1-" + Guid.NewGuid().ToString("N")[..6];
        // An In of 700 and an Out of 200 are both dated today, so a filter on Out from today
        // onward keeps the 200 row.
        await RecordAsync(TransactionType.In, 700m, project.Id, tag);
        await RecordAsync(TransactionType.Out, 200m, project.Id, tag);

        var list = await Loaded(ApplicationServiceProvider.CreateInstance<CashierViewModel>());
        // The page is shown and closed at once so its layout and bindings run against the loaded
        // view model; the test only needs this not to throw.
        var window = new Window { Content = new CashierPage { DataContext = list }, Width = 1200, Height = 800 };
        window.Show();
        window.Close();
        list.FilterCashierVm.CashierFilterLocal.TransactionType = TransactionType.Out;
        list.FilterCashierVm.CashierFilterLocal.StartDate = DateTime.Today;
        await list.FilterCashierVm.FilterButtonCommand.Execute(null!);

        // ActiveCount is 2 for the two criteria set, type and start date. Movements from other
        // tests dated today may also pass, hence the lower bound of 200 on OutMoneyAmount and no
        // exact total; InMoneyAmount is 0 because every kept row is Out.
        Assert.Equal(2, list.FilterCashierVm.ActiveCount);
        Assert.All(list.CashierList, c => Assert.Equal(TransactionType.Out, c.TransactionType));
        Assert.Contains(list.CashierList, c => c.Comment == tag);
        Assert.True(list.OutMoneyAmount >= 200m);
        Assert.Equal(0m, list.InMoneyAmount);

        // Clearing must bring the count back to 0 and leave the list with no Filter at all.
        await list.FilterCashierVm.ClearButtonCommand.Execute(null!);
        Assert.Equal(0, list.FilterCashierVm.ActiveCount);
        Assert.Null(list.Filter);
    }

    // One movement's page opens (and draws); an edit is stored
    [AvaloniaFact]
    public async Task A_movement_page_opens_draws_and_its_edit_is_stored()
    {
        await MasterAsync();
        var project = await NewProjectAsync();
        var tag = "CA3-" + Guid.NewGuid().ToString("N")[..6];
        await RecordAsync(TransactionType.In, 300m, project.Id, tag);
        var stored = Assert.Single(await MovementsAsync(tag));

        // The stored DTO is passed as a constructor argument, and a null LoadErrorText means its
        // details loaded.
        var page = await Loaded(ApplicationServiceProvider.CreateInstance<CashierOverviewViewModel>(stored));
        Assert.Null(page.LoadErrorText);
        var window = new Window { Content = new CashierOverviewPage { DataContext = page }, Width = 1000, Height = 700 };
        window.Show();
        window.Close();

        // The edit form is built from a CashierLocal mapped from the stored DTO with the program's
        // AutoMapper configuration. The test waits until the form resolves the movement's project,
        // and after saving, a single row showing 350 proves the save updated the movement rather
        // than adding one.
        var edit = ApplicationServiceProvider.CreateInstance<AddCashierViewModel>(
            Apps.MVVM.Startup.AutoMapperConfiguration.ObjectMapper.Map<CashierLocal>(stored));
        await Until(() => edit.SelectedProject is not null);
        edit.CashierLocal.Amount = 350m;
        await edit.SaveButtonCommand.Execute();
        Assert.Equal(350m, Assert.Single(await MovementsAsync(tag)).Amount);
    }

    // The till is counted and kept in the history; the day journal refuses a reversed period
    [AvaloniaFact]
    public async Task The_till_count_is_kept_and_the_day_journal_refuses_a_reversed_period()
    {
        await MasterAsync();
        // Counting exactly the expected cash must give a history row marked exact. The error text
        // is passed as the assertion message, so a failure shows it, and the history is awaited
        // because it refreshes after the save.
        var count = await Loaded(ApplicationServiceProvider.CreateInstance<CashCountPanelViewModel>());
        count.CountedAmount = count.ExpectedCashAmount;
        count.CashCountNote = "Caisse juste";
        await count.SaveCommand.Execute();
        Assert.True(string.IsNullOrEmpty(count.CashCountError), count.CashCountError);
        await Until(() => count.CashCountHistory.Any(row => row.Note == "Caisse juste" && row.IsExact));

        // A difference is kept as such (and booked to the chart of accounts the program seeds).
        count.CountedAmount = count.ExpectedCashAmount + 10m;
        count.CashCountNote = "Billet trouvé";
        await count.SaveCommand.Execute();
        Assert.True(string.IsNullOrEmpty(count.CashCountError), count.CashCountError);
        await Until(() => count.CashCountHistory.Any(row => row.Note == "Billet trouvé" && !row.IsExact));

        // The start date is today and the end date yesterday, so the period is reversed and
        // PrintAsync must set DayJournalError.
        var journal = ApplicationServiceProvider.CreateInstance<DayJournalPanelViewModel>();
        journal.DayJournalDate = DateTime.Today;
        journal.DayJournalEndDate = DateTime.Today.AddDays(-1);
        await journal.PrintAsync();
        Assert.False(string.IsNullOrEmpty(journal.DayJournalError));
    }

    // A bounced cheque moves the day journal no more than it moves the cash position
    [AvaloniaFact]
    public async Task A_bounced_cheque_keeps_the_day_journal_in_step_with_the_cash_position()
    {
        await MasterAsync();
        var day = new DateTime(2019, 6, 3);
        // A 400 cheque withdrawal is created directly through the service on a fixed day, then
        // marked bounced through the list's command; the journal's closing for that day must equal
        // the position's cash for the same day.
        var cheque = await ApplicationServiceProvider.CreatePerCallService<ICashierAppService>().CreateAsync(new CreateCashierDto
        {
            CashierType = CashierType.Cheque, TransactionType = TransactionType.Withdrawal, Date = day, Amount = 400m,
        });
        var list = await Loaded(ApplicationServiceProvider.CreateInstance<CashierViewModel>());
        await list.MarkChequeBouncedCommand.Execute(cheque);

        var journal = await ApplicationServiceProvider.CreatePerCallService<ICashJournalService>().BuildAsync(day);
        var position = await ApplicationServiceProvider.CreatePerCallService<ICashPositionService>().GetPositionAsync(day);
        Assert.Equal(position.Cash, journal.Closing);
    }

    // A cashier name is added from the form and a duplicate is refused
    [AvaloniaFact]
    public async Task A_cashier_name_is_added_from_the_form_and_a_duplicate_is_refused()
    {
        await MasterAsync();
        var form = ApplicationServiceProvider.CreateInstance<AddCashierViewModel>();
        await Until(() => form.ProjectList is not null);
        var name = "Caisse-" + Guid.NewGuid().ToString("N")[..6];

        // The name editor is opened twice with the same random name. The first save adds the name
        // to SearchedCashierNames, and the second must set IsNameAlreadyExist.
        await form.OpenAddCashierNamesViewCommand.Execute();
        form.AddEditCashierNameVm.Name = name;
        await form.AddEditCashierNameVm.SaveCommand.Execute();
        await Until(() => form.SearchedCashierNames.Any(n => n.Name == name));

        await form.OpenAddCashierNamesViewCommand.Execute();
        form.AddEditCashierNameVm.Name = name;
        await form.AddEditCashierNameVm.SaveCommand.Execute();
        Assert.True(form.AddEditCashierNameVm.IsNameAlreadyExist);
    }

    // A movement for a client is found by the client filter, and only it
    [AvaloniaFact]
    public async Task A_client_movement_is_kept_by_the_client_filter_and_others_are_not()
    {
        await MasterAsync();
        var project = await NewProjectAsync();
        var clients = ApplicationServiceProvider.CreatePerCallService<CytaVex.Clients.IClientAppService>();
        var payer = await clients.CreateAsync(new CytaVex.Clients.Dtos.CreateClientDto { FirstName = "Payeur", LastName = "FILTRE", Phone = "0550007777" });
        var tag = "CAF-" + Guid.NewGuid().ToString("N")[..6];

        // The first movement is tied to a newly created client. The second, tagged with "-other",
        // goes through RecordAsync, which sets no client, so only the first should pass the client
        // filter.
        var form = ApplicationServiceProvider.CreateInstance<AddCashierViewModel>();
        await Until(() => form.ProjectList is not null);
        form.SelectedTransactionType = TransactionType.In;
        form.SelectedCashierType = CashierType.Cash;
        form.SelectedProject = form.ProjectList!.Single(p => p.Id == project.Id);
        form.SelectedEntityType = CashierEntityType.Client;
        form.SelectedClient = await clients.GetClientByIdAsync(payer.Id);
        form.CashierLocal.Amount = 900m;
        form.CashierLocal.Comment = tag;
        await form.SaveButtonCommand.Execute();
        await RecordAsync(TransactionType.In, 50m, project.Id, tag + "-other");

        // The client choice shows (and applies) once the entity type is Client, as on screen.
        var list = await Loaded(ApplicationServiceProvider.CreateInstance<CashierViewModel>());
        // The entity type is set to Client before the client is chosen, matching the order on
        // screen. ActiveCount is 2 for the entity type and the client, and Single proves the other
        // movement was filtered out.
        list.FilterCashierVm.CashierFilterLocal.EntityType = CashierEntityType.Client;
        await list.FilterCashierVm.SelectClientCommand.Execute(await clients.GetClientByIdAsync(payer.Id));
        await list.FilterCashierVm.FilterButtonCommand.Execute(null!);

        var only = Assert.Single(list.CashierList);
        Assert.Equal(tag, only.Comment);
        Assert.Equal(2, list.FilterCashierVm.ActiveCount);
    }

    // A movement with no project opens for edit with its payer; no project is chosen
    [AvaloniaFact]
    public async Task A_movement_without_project_opens_for_edit_with_its_payer()
    {
        await MasterAsync();
        var clients = ApplicationServiceProvider.CreatePerCallService<CytaVex.Clients.IClientAppService>();
        var payer = await clients.CreateAsync(new CytaVex.Clients.Dtos.CreateClientDto { FirstName = "Payeur", LastName = "SANSPROJET", Phone = "0550008888" });
        var tag = "CAP-" + Guid.NewGuid().ToString("N")[..6];
        // The movement is created through the service with a client as payer and no project. The
        // edit form must resolve the client from the movement's EntityId and leave SelectedProject
        // null.
        await ApplicationServiceProvider.CreatePerCallService<ICashierAppService>().CreateAsync(new CreateCashierDto
        {
            CashierType = CashierType.Cash, TransactionType = TransactionType.In, Date = DateTime.Today, Amount = 80m,
            EntityType = CashierEntityType.Client, EntityId = payer.Id, Comment = tag,
        });
        var stored = Assert.Single(await MovementsAsync(tag));

        var edit = ApplicationServiceProvider.CreateInstance<AddCashierViewModel>(
            Apps.MVVM.Startup.AutoMapperConfiguration.ObjectMapper.Map<CashierLocal>(stored));
        await Until(() => edit.SelectedClient is not null);
        Assert.Equal(payer.Id, edit.SelectedClient!.Id);
        Assert.Null(edit.SelectedProject);
    }

    // Opening the name editor freezes the form from the UI thread, where its bindings live
    [AvaloniaFact]
    public async Task Opening_the_name_editor_sets_the_freeze_on_the_ui_thread()
    {
        await MasterAsync();
        var form = ApplicationServiceProvider.CreateInstance<AddCashierViewModel>();
        await Until(() => form.ProjectList is not null);
        // The flag stays null until IsFreezeMainWindow changes; the handler then records whether
        // the change was raised on the UI thread, and the wait ends at the first such change.
        bool? onUiThread = null;
        form.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(AddCashierViewModel.IsFreezeMainWindow))
                onUiThread = Avalonia.Threading.Dispatcher.UIThread.CheckAccess();
        };

        await form.OpenAddCashierNamesViewCommand.Execute();
        await Until(() => onUiThread is not null);
        Assert.True(onUiThread);
    }
}
