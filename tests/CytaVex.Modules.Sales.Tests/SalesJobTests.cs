using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.VisualTree;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Modules.Financing.Views;
using System.Reactive.Linq;
using Avalonia.Threading;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Authorization;
using CytaVex.Apps.Tests;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Crm;
using CytaVex.Enums;
using CytaVex.EntityFrameworkCore;
using CytaVex.Financing;
using CytaVex.Hr;
using CytaVex.Legal;
using CytaVex.Modularity;
using CytaVex.Modules.Hr;
using CytaVex.Modules.Financing.ViewModels;
using CytaVex.Modules.Hr.ViewModels;
using CytaVex.Modules.Hr.Views;
using CytaVex.Modules.Legal.ViewModels;
using CytaVex.Modules.Sales.ViewModels;
using CytaVex.Modules.Sales.Views;
using CytaVex.Modules.Sav.ViewModels;
using CytaVex.Projects;
using CytaVex.Projects.Blocs.Dtos;
using CytaVex.Projects.Blocs.Floors.Appartments.Dtos;
using CytaVex.Projects.Blocs.Floors.Dtos;
using CytaVex.Projects.Dtos;
using CytaVex.Projects.Blocs.Floors.Appartments;
using CytaVex.Projects.Parkings;
using CytaVex.Projects.Premises;
using CytaVex.Sales;
using CytaVex.Sav;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using static CytaVex.Apps.Tests.PointerInput;

namespace CytaVex.Modules.Sales.Tests;

/// <summary>
/// Jobs of sales, after-sales, legal, financing and HR, through the
/// modules' view models and services as the program joins them.
/// </summary>
public class SalesJobTests
{
    /// <summary>
    /// Shorthand used throughout; the tests resolve services anew at each use rather than keeping
    /// one instance.
    /// </summary>
    private static T Service<T>() => ApplicationServiceProvider.CreatePerCallService<T>();

    /// <summary>
    /// Up to 400 turns 25 ms apart, about ten seconds, running the queued UI jobs each time; the
    /// final assert fails the test if the condition is still false.
    /// </summary>
    private static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 400 && !done(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
        Assert.True(done());
    }

    /// <summary>Lets the reloads a change sets off on a page (search, realtime) finish before the next step.</summary>
    private static async Task Quiet(Apps.MVVM.ViewModels.LazyLoadedViewModelBase page)
    {
        // A fixed 24 turns, about 600 ms, come first because IsLoaded can still be true before a
        // reload started by the last change has begun; waiting for IsLoaded afterwards lets that
        // reload finish.
        for (var i = 0; i < 24; i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
        await Until(() => page.IsLoaded);
    }

    private static async Task<T> Loaded<T>(T vm) where T : Apps.MVVM.ViewModels.LazyLoadedViewModelBase
    {
        // Returns the same instance so a call can both wait and assign, as in "var page = await
        // Loaded(...)".
        await Until(() => vm.IsLoaded);
        return vm;
    }

    /// <summary>A programme with one available apartment at 10 000 000, and a client.</summary>
    private static async Task<(Guid Project, Guid Apartment, GetClientDto Client)> UnitAndClientAsync(decimal? pricePerSqm = 100_000m)
    {
        // Six hex characters from a new Guid tag every name, so lookups by name find only this
        // run's rows.
        var tag = Guid.NewGuid().ToString("N")[..6];
        Guid type, facade;
        // The apartment type and facade are taken from data already in the database; if either
        // table is empty, FirstAsync throws.
        using (var scope = ApplicationServiceProvider.Provider.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<PlatformDbContext>();
            type = (await db.Set<ApartmentType>().FirstAsync()).Id;
            facade = (await db.Set<ApartmentFacade>().FirstAsync()).Id;
        }

        // One bloc "A", one floor "1" and one apartment of Size 100 at pricePerSqm; with the
        // default 100 000 per square metre the unit comes to 100 × 100 000 = 10 000 000.
        var project = await Service<IProjectAppService>().CreateAsync(new CreateProjectDto
        {
            Name = "Résidence " + tag, Address = "12 rue des Lilas", ProjectDate = DateTime.Today,
            CurrentProjectStatus = ProjectStatus.InProgress,
            Blocs = [new CreateBlocDto { Name = "A", Floors = [new CreateFloorDto { Name = "1", Apartments =
                [new CreateApartmentDto { Name = "A1-" + tag, Size = 100, Price = pricePerSqm, Status = Status.Available,
                    ApartmentTypeId = type, ApartmentFacadeId = facade, ApartmentModes = [] }] }] }]
        });
        Guid apartment;
        // The apartment's id is not taken from the create call; it is found by its tagged, unique
        // name.
        using (var scope = ApplicationServiceProvider.Provider.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<PlatformDbContext>();
            apartment = (await db.Set<Apartment>().FirstAsync(a => a.Name == "A1-" + tag)).Id;
        }

        // The phone number is "0550" followed by the first four characters of the tag.
        var client = await Service<IClientAppService>().CreateAsync(new CreateClientDto
        {
            FirstName = "Karim", LastName = "Benali " + tag, Phone = "0550" + tag[..4], Email = "", Address = "", BirthPlace = ""
        });
        return (project.Id, apartment, client);
    }

    private static async Task<long> AdminRoleAsync()
    {
        // Finds the signed-in user by SignedIn.UserName and returns the role of its first
        // UserRoles row, which the validation rules below are saved with.
        using var scope = ApplicationServiceProvider.Provider.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<PlatformDbContext>();
        var admin = await db.Users.FirstAsync(u => u.UserName == SignedIn.UserName);
        return (await db.UserRoles.FirstAsync(r => r.UserId == admin.Id)).RoleId;
    }

    [AvaloniaFact]
    public async Task The_menu_offers_the_pages_of_the_five_modules()
    {
        var master = await SignedIn.MasterAsync();
        // Each menu item carries the page view-model type it opens.
        var pages = master.MenuItems.Select(item => item.Type).ToList();
        Assert.Contains(typeof(QuotesViewModel), pages);
        Assert.Contains(typeof(PriceListsViewModel), pages);
        Assert.Contains(typeof(CommissionsViewModel), pages);
        Assert.Contains(typeof(ReservesViewModel), pages);
        Assert.Contains(typeof(LegalChainsViewModel), pages);
        Assert.Contains(typeof(CreditFilesViewModel), pages);
        Assert.Contains(typeof(EmployeesViewModel), pages);
        Assert.Contains(typeof(LeavesViewModel), pages);
        // CanOpen on each entity key shows that an entity link of that type has something to open
        // it.
        var entityUi = ApplicationServiceProvider.ResolveService<IEntityUi>();
        foreach (var type in new[] { "quote", "reserve", "legalchain", "creditfile", "employee", "expense" })
            Assert.True(entityUi.CanOpen(type), type);
    }

    // Every page of the five modules opens from its menu entry: the view the registry finds for it loads in a window
    [AvaloniaFact]
    public async Task Every_page_of_the_five_modules_opens_in_a_window()
    {
        await SignedIn.MasterAsync();
        foreach (var type in new[] { typeof(QuotesViewModel), typeof(PriceListsViewModel), typeof(CommissionsViewModel), typeof(ReservesViewModel),
                     typeof(LegalChainsViewModel), typeof(CreditFilesViewModel), typeof(EmployeesViewModel), typeof(LeavesViewModel) })
        {
            // TryCreateViewFor finds the view registered for the view-model type; IsAssignableFrom
            // fails the test when none is found.
            var vm = ApplicationServiceProvider.CreateInstance(type)!;
            var view = Assert.IsAssignableFrom<Control>(Apps.Startup.AppBootstrapper.Views.TryCreateViewFor(type));
            view.DataContext = vm;
            var window = new Window { Content = view };
            window.Show();
            // The cast requires every page to derive from LazyLoadedViewModelBase, and the window
            // closes only after its load has ended.
            await Loaded((Apps.MVVM.ViewModels.LazyLoadedViewModelBase)vm);
            Dispatcher.UIThread.RunJobs();
            window.Close();
        }
    }

    // A draft made in the editor lists on the quotes page; accepted, its unit is reserved; the editor refuses a quote without client
    [AvaloniaFact]
    public async Task A_quote_is_drafted_sent_and_accepted_which_reserves_the_unit()
    {
        await SignedIn.MasterAsync();
        var (project, apartment, client) = await UnitAndClientAsync();
        // An off-plan sale needs the programme's FGCMPI guarantee before the unit is reserved.
        await Service<IFgcmpiService>().SaveCertificateAsync(new SaveFgcmpiCertificateDto
        {
            ProjectId = project, Number = "FG-" + Guid.NewGuid().ToString("N")[..6], ObtainedAt = DateTime.Today.AddMonths(-1), ValidUntil = DateTime.Today.AddYears(1)
        });

        // The editor gets a QuoteEditorContext for the apartment; the first confirm has no client
        // and must leave the QuoteNeedsClient error.
        var editor = await Loaded((AddEditQuoteViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(AddEditQuoteViewModel), new QuoteEditorContext(PropertyKind.Apartment, apartment))!);
        // 9 500 000 is 500 000 below the unit's 10 000 000.
        editor.ProposedPrice = 9_500_000m;
        await editor.ConfirmCommand.Execute();
        Assert.Equal(LanguageLocalizer.Instance["QuoteNeedsClient"], editor.Error);

        editor.SelectedClient = editor.Clients.Single(c => c.Id == client.Id);
        await editor.ConfirmCommand.Execute();
        Assert.False(editor.HasError, editor.Error);

        var page = await Loaded(ApplicationServiceProvider.CreateInstance<QuotesViewModel>());
        page.SearchText = client.LastName;
        // The search uses the client's tagged last name, and Until waits for the reload it sets
        // off.
        await Until(() => page.Quotes.Any(q => q.Dto.ClientId == client.Id));
        var row = Assert.Single(page.Quotes, q => q.Dto.ClientId == client.Id);
        Assert.True(row.IsDraft);
        // Letting the page settle keeps its reloads from racing with the changes made next through
        // the service.
        await Quiet(page);

        // The administrator has no discount cap, so the send goes to the validation rules.
        var shared = Service<IQuoteAppService>();
        // SendAsync may hold the quote for validation instead of sending it; then MarkSentAsync on
        // the concrete QuoteAppService sets it sent directly, so the cast needs the resolved
        // service to be that class.
        var sent = await shared.SendAsync(row.Dto.Id);
        var quote = await shared.GetAsync(row.Dto.Id);
        if (!sent.Sent) await ((QuoteAppService)shared).MarkSentAsync(quote.Id);
        await Quiet(page);
        // An explicit refresh reloads the rows, so the row read next has the Sent status.
        await page.RefreshCommand.Execute();
        row = page.Quotes.Single(q => q.Dto.Id == quote.Id);
        Assert.True(row.IsSent);

        // Accepting goes through the page's command, whose result shows in SaveErrorText,
        // InfoMessage and the stored quote and unit.
        await page.AcceptCommand.Execute(row);
        Assert.False(page.IsShowSaveError, page.SaveErrorText);
        Assert.Equal(QuoteStatus.Accepted, (await Service<IQuoteAppService>().GetAsync(quote.Id)).Status);
        // Reading the apartment back shows the acceptance reserved the unit itself, not just the
        // quote.
        Assert.Equal(Status.Reserved, (await Service<IApartmentAppService>().GetAsync(apartment)).Status);
        Assert.Equal(LanguageLocalizer.Instance["QuoteAcceptedInfo"], page.InfoMessage);

        // A second acceptance of the reserved unit is refused and changes nothing.
        var outcome = await QuoteAcceptance.AcceptAsync(quote, Service<IQuoteAppService>(),
            Service<IApartmentAppService>(), Service<IPremiseAppService>(), Service<IParkingAppService>());
        // The second acceptance must report Accepted false since the unit is already reserved.
        Assert.False(outcome.Accepted);
    }

    // A sold unit gets its commission, validated then paid, and its legal chain, whose
    // first step is reached and whose deed step is refused without the deed
    [AvaloniaFact]
    public async Task A_sold_unit_gets_its_commission_and_its_legal_chain()
    {
        await SignedIn.MasterAsync();
        var (project, apartment, client) = await UnitAndClientAsync();
        await Service<IFgcmpiService>().SaveCertificateAsync(new SaveFgcmpiCertificateDto
        {
            ProjectId = project, Number = "FG-" + Guid.NewGuid().ToString("N")[..6], ObtainedAt = DateTime.Today.AddMonths(-1), ValidUntil = DateTime.Today.AddYears(1)
        });
        // The unit is set to Reserved and then Sold for the client; the commission and the legal
        // chain are then looked up by this apartment.
        await Service<IApartmentAppService>().UpdateApartmentStatusAsync(apartment, client.Id, PaymentType.Cash, Status.Reserved);
        await Service<IApartmentAppService>().UpdateApartmentStatusAsync(apartment, client.Id, PaymentType.Cash, Status.Sold);

        var commissions = await Loaded(ApplicationServiceProvider.CreateInstance<CommissionsViewModel>());
        await Until(() => commissions.Commissions.Any(c => c.Dto.PropertyId == apartment));
        var commission = commissions.Commissions.Single(c => c.Dto.PropertyId == apartment);
        // An unvalidated commission can be validated but not yet marked paid.
        Assert.True(commission.CanValidate);
        Assert.False(commission.CanMarkPaid);
        // Each command sits between settle waits, and the row is fetched again afterwards because
        // the list may have reloaded with new row objects.
        await Quiet(commissions);
        await commissions.ValidateCommand.Execute(commission);
        await Quiet(commissions);
        commission = commissions.Commissions.Single(c => c.Dto.PropertyId == apartment);
        // SaveErrorText is passed as the assertion message, so a refused validation shows why.
        Assert.True(commission.CanMarkPaid, commissions.SaveErrorText);
        await commissions.MarkPaidCommand.Execute(commission);
        await Quiet(commissions);
        Assert.Equal(CommissionStatus.Paid, commissions.Commissions.Single(c => c.Dto.PropertyId == apartment).Dto.Status);

        var chains = await Loaded(ApplicationServiceProvider.CreateInstance<LegalChainsViewModel>());
        await Until(() => chains.Chains.Any(c => c.Dto.ApartmentId == apartment));
        var chain = chains.Chains.Single(c => c.Dto.ApartmentId == apartment);
        await Quiet(chains);
        // The detail page is opened on the chain's id through LegalChainDetailContext.
        var detail = await Loaded((LegalChainDetailViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(LegalChainDetailViewModel), new LegalChainDetailContext(chain.Dto.Id))!);
        await Quiet(detail);
        // The first step must be the current one before it can be advanced.
        var first = detail.Steps[0];
        Assert.True(first.IsCurrent);
        await detail.AdvanceCommand.Execute(first);
        // detail.Error is shown if the advance was refused.
        Assert.True(detail.Steps[0].IsReached, detail.Error);

        // Once the first step is reached, the deed step is expected to be current; advancing it
        // without the deed sets an error and leaves it unreached.
        var deed = detail.Steps.Single(step => step.Dto.Kind == LegalStepKind.DeedSigned);
        Assert.True(deed.IsCurrent);
        await detail.AdvanceCommand.Execute(deed);
        Assert.True(detail.HasError);
        Assert.False(detail.Steps.Single(step => step.Dto.Kind == LegalStepKind.DeedSigned).IsReached);

        // Reverting the first step must clear its reached state again.
        await detail.RevertCommand.Execute(detail.Steps[0]);
        Assert.False(detail.Steps[0].IsReached);
    }

    // A price list phase saved in the editor shows on the project's price lists and prices the unit; archived, it stops pricing
    [AvaloniaFact]
    public async Task A_price_list_prices_the_units_of_its_type_until_it_is_archived()
    {
        await SignedIn.MasterAsync();
        // A unit without its own price, so the price list prices it.
        var (project, apartment, _) = await UnitAndClientAsync(pricePerSqm: null);
        Guid? type;
        using (var scope = ApplicationServiceProvider.Provider.CreateScope())
            type = (await scope.ServiceProvider.GetRequiredService<PlatformDbContext>().Set<Apartment>().FirstAsync(a => a.Id == apartment)).ApartmentTypeId;

        var editor = await Loaded((AddEditPriceListViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(AddEditPriceListViewModel), new PriceListEditorContext(project))!);
        // A confirm with nothing filled in must be refused.
        await editor.ConfirmCommand.Execute();
        Assert.True(editor.HasError);
        editor.PhaseName = "Phase 1";
        // A start date of yesterday makes the phase already running today.
        editor.StartDate = DateTime.Today.AddDays(-1);
        // 120 000 per square metre on the 100 square metre unit gives the 12 000 000 asserted
        // below.
        editor.Lines.First(line => line.ApartmentTypeId == type).PricePerSqm = 120_000m;
        await editor.ConfirmCommand.Execute();
        Assert.False(editor.HasError, editor.Error);

        var page = await Loaded(ApplicationServiceProvider.CreateInstance<PriceListsViewModel>());
        await Quiet(page);
        // Choosing the project loads its cards, so Until waits for the saved phase to appear.
        page.SelectedProject = page.Projects.Single(p => p.Id == project);
        await Until(() => page.Cards.Any(card => card.PhaseName == "Phase 1"));
        await Quiet(page);
        var card = page.Cards.Single(c => c.PhaseName == "Phase 1");
        Assert.True(card.IsActive);

        var prices = Service<IPriceListAppService>();
        // The resolved price reports both where it came from and the amount.
        var price = await prices.ResolvePriceAsync(PropertyKind.Apartment, apartment);
        Assert.Equal(PriceSource.PriceList, price.Source);
        Assert.Equal(12_000_000m, price.EffectivePrice);

        // After archiving, the unit has neither a price list nor its own price, so Source is None.
        await prices.ArchiveAsync(card.Dto.Id);
        Assert.Equal(PriceSource.None, (await Service<IPriceListAppService>().ResolvePriceAsync(PropertyKind.Apartment, apartment)).Source);
    }

    // A discount above the rule's threshold waits for approval; once approved, the module's handler sends the quote
    [AvaloniaFact]
    public async Task A_discount_above_the_threshold_waits_for_approval_and_is_sent_once_approved()
    {
        await SignedIn.MasterAsync();
        var (_, apartment, client) = await UnitAndClientAsync();
        // The rules saved below take this role; the last argument of SaveRuleAsync is true to turn
        // a rule on and false to turn it off again.
        var adminRole = await AdminRoleAsync();
        var validations = Service<Validations.IValidationService>();
        // A QuoteDiscount rule with threshold 2; the proposed 9 500 000 against the 10 000 000
        // unit is a 500 000 (5%) discount, which the test expects to go over it.
        await validations.SaveRuleAsync(Validations.ValidationActType.QuoteDiscount, 2m, false, adminRole, true);
        var quotes = Service<IQuoteAppService>();
        var draft = await quotes.CreateDraftAsync(new SaveQuoteDto
        {
            ClientId = client.Id, PropertyKind = PropertyKind.Apartment, PropertyId = apartment, ProposedPrice = 9_500_000m, ValidityDays = 15
        });

        // A seller other than the approver sends it.
        var admin = AppSession.UserId;
        // AppSession.UserId is swapped for SellerUserId only for the send and put back in finally,
        // since every later test runs under the same session.
        SendQuoteResultDto outcome;
        try
        {
            AppSession.UserId = SellerUserId;
            outcome = await quotes.SendAsync(draft.Id);
        }
        finally
        {
            AppSession.UserId = admin;
        }
        // The send is held: not sent, the quote stays a draft, and a pending validation exists for
        // it.
        Assert.False(outcome.Sent);
        Assert.Equal(QuoteStatus.Draft, (await quotes.GetAsync(draft.Id)).Status);
        var pending = await validations.FindPendingAsync(Validations.ValidationActType.QuoteDiscount, draft.Id);
        Assert.NotNull(pending);

        // FindPendingAsync returned a nullable id, checked non-null above.
        await validations.ApproveAsync(pending!.Value);
        // The approval's handler sends the quote asynchronously, so this polls for up to 100 × 50
        // ms, reading through a fresh service each time.
        for (var i = 0; i < 100 && (await Service<IQuoteAppService>().GetAsync(draft.Id)).Status != QuoteStatus.Sent; i++)
            await Task.Delay(50);
        Assert.Equal(QuoteStatus.Sent, (await Service<IQuoteAppService>().GetAsync(draft.Id)).Status);
        // Saving the rule with false turns it off again so other tests' sends are not held.
        await validations.SaveRuleAsync(Validations.ValidationActType.QuoteDiscount, 2m, false, adminRole, false);
    }

    /// <summary>A requester who is not the signed-in administrator, so the administrator may decide.</summary>
    private const long SellerUserId = 987_654;

    // The quote overview opens through the "quote" entity link and offers the actions its status allows
    [AvaloniaFact]
    public async Task The_quote_overview_shows_a_draft_with_send_as_its_lead_action()
    {
        await SignedIn.MasterAsync();
        var (_, apartment, client) = await UnitAndClientAsync();
        var draft = await Service<IQuoteAppService>().CreateDraftAsync(new SaveQuoteDto
        {
            ClientId = client.Id, PropertyKind = PropertyKind.Apartment, PropertyId = apartment, ProposedPrice = 9_000_000m, ValidityDays = 10
        });

        // The overview is built from a QuoteOverviewContext on the draft's id.
        var overview = await Loaded((QuoteOverviewViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(QuoteOverviewViewModel), new QuoteOverviewContext(draft.Id))!);
        Assert.True(overview.HasQuote);
        // For a draft the lead action is Send; refusing is not offered, cancelling is.
        Assert.True(overview.HasLead);
        Assert.Equal(LanguageLocalizer.Instance["QuoteSend"], overview.LeadText);
        Assert.False(overview.CanRefuse);
        Assert.True(overview.CanCancel);

        // Showing the view with the loaded overview checks that it renders without throwing.
        var window = new Window { Content = new QuoteOverviewView { DataContext = overview, ViewModel = overview } };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        window.Close();
    }

    // A reserve recorded on a unit lists on the reserves page with its severity filter
    [AvaloniaFact]
    public async Task A_reserve_lists_on_the_reserves_page_and_the_severity_filter_keeps_it()
    {
        await SignedIn.MasterAsync();
        var (project, apartment, client) = await UnitAndClientAsync();
        var saved = await Service<IReserveAppService>().SaveAsync(new SaveReserveDto
        {
            ProjectId = project, PropertyId = apartment, PropertyLabel = "A1", ClientId = client.Id,
            Location = "Salle de bain", Description = "Fissure sur le carrelage", Severity = ReserveSeverity.Major
        });

        var page = await Loaded(ApplicationServiceProvider.CreateInstance<ReservesViewModel>());
        // Severities lists Urgent as well as the two levels the filter is set to here.
        Assert.Contains(ReserveSeverity.Urgent, page.Severities);
        // The Major filter must bring the Major reserve in; switching to Minor must drop it, and
        // All also holds if the list ends up empty.
        page.SeverityFilter = ReserveSeverity.Major;
        await Until(() => page.Reserves.Any(r => r.Dto.Id == saved.Id));
        await Quiet(page);
        page.SeverityFilter = ReserveSeverity.Minor;
        await Until(() => page.Reserves.All(r => r.Dto.Id != saved.Id));
        await Quiet(page);
    }

    // The "devis" domain: the assistant's tools list a programme's open reserves and the quotes sent
    [AvaloniaFact]
    public async Task The_assistant_tools_list_open_reserves_and_running_quotes()
    {
        await SignedIn.MasterAsync();
        var (project, apartment, client) = await UnitAndClientAsync();
        var reserve = await Service<IReserveAppService>().SaveAsync(new SaveReserveDto
        {
            ProjectId = project, PropertyId = apartment, PropertyLabel = "A1", ClientId = client.Id,
            Location = "Cuisine", Description = "Robinet qui fuit", Severity = ReserveSeverity.Urgent
        });
        var projectName = (await Service<IProjectAppService>().GetShortProjectListAsync()).Single(p => p.Id == project).Name;
        // Every loaded module adds its AI tools; each tool is then picked by its name.
        var tools = Apps.Startup.AppBootstrapper.Modules.Modules.SelectMany(module => module.GetAiTools()).ToList();

        // Tool arguments use the tools' own keys; "urgente" as gravite matches the Urgent reserve,
        // and a row must carry both its number and that word.
        var open = await tools.Single(t => t.Name == "reserves_ouvertes")
            .ExecuteAsync(new Dictionary<string, string> { ["programme"] = projectName, ["gravite"] = "urgente" });
        Assert.Contains(open.Rows, line => line.Contains(reserve.Number) && line.Contains("urgente"));
        // An unknown programme name still gets an answer, with a Precision text set.
        var unknown = await tools.Single(t => t.Name == "reserves_ouvertes")
            .ExecuteAsync(new Dictionary<string, string> { ["programme"] = "Aucun programme de ce nom" });
        Assert.NotNull(unknown.Precision);

        var draft = await Service<IQuoteAppService>().CreateDraftAsync(new SaveQuoteDto
        {
            ClientId = client.Id, PropertyKind = PropertyKind.Apartment, PropertyId = apartment, ProposedPrice = 10_000_000m, ValidityDays = 15
        });
        // MarkSentAsync sets the quote sent without passing through SendAsync's validation, so the
        // running-quotes tool lists it.
        await ((QuoteAppService)Service<IQuoteAppService>()).MarkSentAsync(draft.Id);
        var running = await tools.Single(t => t.Name == "devis_en_cours")
            .ExecuteAsync(new Dictionary<string, string> { ["recherche"] = client.LastName });
        // A row starts with a "[[quote:" token followed by the quote's id.
        Assert.Contains(running.Rows, line => line.StartsWith("[[quote:" + draft.Id));
    }

    // A programme named exactly is chosen even when another programme's name contains its name
    [AvaloniaFact]
    public async Task Naming_a_programme_exactly_lists_its_open_reserves_even_when_another_programme_name_contains_it()
    {
        await SignedIn.MasterAsync();
        var (project, apartment, client) = await UnitAndClientAsync();
        var reserve = await Service<IReserveAppService>().SaveAsync(new SaveReserveDto
        {
            ProjectId = project, PropertyId = apartment, PropertyLabel = "A1", ClientId = client.Id,
            Location = "Séjour", Description = "Volet bloqué", Severity = ReserveSeverity.Minor
        });
        var projectName = (await Service<IProjectAppService>().GetShortProjectListAsync()).Single(p => p.Id == project).Name;
        // A second programme whose name contains the first one's followed by " II"; the exact name
        // must still pick the first, with no Precision asked for.
        await Service<IProjectAppService>().CreateAsync(new CreateProjectDto { Name = projectName + " II", Blocs = [] });
        var tools = Apps.Startup.AppBootstrapper.Modules.Modules.SelectMany(module => module.GetAiTools()).ToList();

        var open = await tools.Single(t => t.Name == "reserves_ouvertes")
            .ExecuteAsync(new Dictionary<string, string> { ["programme"] = projectName });

        Assert.Null(open.Precision);
        Assert.Contains(open.Rows, line => line.Contains(reserve.Number));
    }

    // A notary saved in the directory lists there; one without name is refused
    [AvaloniaFact]
    public async Task A_notary_is_added_to_the_directory_and_one_without_name_is_refused()
    {
        await SignedIn.MasterAsync();
        var registry = await Loaded(ApplicationServiceProvider.CreateInstance<NotaryRegistryViewModel>());
        // A four-character suffix keeps the name unique across runs.
        var name = "Maître Haddad " + Guid.NewGuid().ToString("N")[..4];
        registry.Name = name;
        registry.Office = "Étude Haddad, Oran";
        await registry.SaveCommand.Execute();
        await Until(() => registry.Rows.Any(r => r.Name == name));

        // A name of only spaces counts as missing.
        registry.Name = "   ";
        Assert.False(registry.CanSave);
    }

    // The bell lists a programme whose FGCMPI certificate runs out soon, and the registry shows it expiring
    [AvaloniaFact]
    public async Task A_certificate_running_out_raises_a_bell_alert_and_shows_in_the_registry()
    {
        await SignedIn.MasterAsync();
        var (project, _, _) = await UnitAndClientAsync();
        var number = "FG-" + Guid.NewGuid().ToString("N")[..6];
        // Valid until five days from today: still valid today but close enough to expiry for the
        // bell and the registry.
        await Service<IFgcmpiService>().SaveCertificateAsync(new SaveFgcmpiCertificateDto
        {
            ProjectId = project, Number = number, ObtainedAt = DateTime.Today.AddYears(-1), ValidUntil = DateTime.Today.AddDays(5)
        });
        var projectName = (await Service<IProjectAppService>().GetShortProjectListAsync()).Single(p => p.Id == project).Name;

        // Of all the registered bell providers, exactly one must be an FgcmpiAlertService.
        var alerts = ApplicationServiceProvider.Provider.GetServices<IShellNotificationProvider>()
            .OfType<Legal.Services.FgcmpiAlertService>().Single();
        var bell = await alerts.GetNotificationsAsync();
        // The alert is titled with the programme's name and leads to the legal chains page.
        var alert = Assert.Single(bell, n => n.Title == projectName);
        Assert.Equal(typeof(LegalChainsViewModel), alert.PageViewModelType);
        Assert.StartsWith(LanguageLocalizer.Instance["FgcmpiExpiringSoonAlert"], alert.Detail);

        var registry = await Loaded(ApplicationServiceProvider.CreateInstance<FgcmpiRegistryViewModel>());
        await Until(() => registry.Rows.Any(c => c.Dto.Number == number));
        var row = registry.Rows.Single(c => c.Dto.Number == number);
        Assert.True(row.IsValidToday);
        Assert.True(row.IsExpiringSoon);
        Assert.False(row.IsExpired);
    }

    // A credit file created for a client's unit lists on the credit files page; deposit moves it on
    [AvaloniaFact]
    public async Task A_credit_file_lists_on_its_page_and_is_deposited_from_the_list()
    {
        await SignedIn.MasterAsync();
        var (_, apartment, client) = await UnitAndClientAsync();
        var files = Service<ICreditFileService>();
        var bank = await files.SaveBankAsync(Guid.Empty, "Banque " + Guid.NewGuid().ToString("N")[..4], "BQ", true);
        // 6 000 000 requested with a personal contribution of 3 500 000.
        var file = await files.SaveFileAsync(new SaveCreditFileDto
        {
            ApartmentId = apartment, ClientId = client.Id, BankId = bank.Id, RequestedAmount = 6_000_000m, PersonalContribution = 3_500_000m
        });

        var page = await Loaded(ApplicationServiceProvider.CreateInstance<CreditFilesViewModel>());
        page.Search = file.Number;
        // The search on the file's number must narrow the list to this one file.
        await Until(() => page.Files.Count == 1 && page.Files[0].Dto.Id == file.Id);
        await Quiet(page);
        var row = Assert.Single(page.Files, f => f.Dto.Id == file.Id);
        Assert.True(row.CanDeposit);

        await page.DepositCommand.Execute(row);
        Assert.False(page.IsShowSaveError, page.SaveErrorText);
        await Quiet(page);
        Assert.Equal(CreditFileStatus.Deposited, (await Service<ICreditFileService>().GetFileAsync(file.Id)).Status);

        row = page.Files.Single(f => f.Dto.Id == file.Id);
        await page.BeginDecideCommand.Execute(row);
        // An empty reason makes the rejection refused, so the file stays Deposited.
        row.ReasonInput = "";
        await page.ConfirmRejectCommand.Execute(row);
        Assert.Equal(CreditFileStatus.Deposited, (await Service<ICreditFileService>().GetFileAsync(file.Id)).Status);

        var detail = await Loaded((CreditFileDetailViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(CreditFileDetailViewModel), new CreditFileDetailContext(file.Id))!);
        Assert.True(detail.HasFile);
        // The detail page lists as many documents as the saved file carries.
        Assert.Equal(file.Documents.Count, detail.Documents.Count);
    }

    // An approved file gets its disbursement plan in the record, a tranche waiting on a milestone of the
    // programme; a tranche without amount is refused; a tranche is disbursed
    [AvaloniaFact]
    public async Task An_approved_credit_file_gets_its_plan_and_a_tranche_is_disbursed()
    {
        await SignedIn.MasterAsync();
        var (project, apartment, client) = await UnitAndClientAsync();
        var construction = Service<global::CytaVex.Chantier.IConstructionAppService>();
        // A construction phase and a milestone thirty days ahead are added to the programme, so a
        // tranche can wait on that milestone.
        var phase = await construction.SavePhaseAsync(Guid.Empty, new global::CytaVex.Carriers.CarrierRef("promotion", project), "Gros œuvre", 1);
        var slab = await construction.SaveMilestoneAsync(Guid.Empty, phase.Id, "Dalle RDC", DateTime.Today.AddDays(30));
        var files = Service<ICreditFileService>();
        var bank = await files.SaveBankAsync(Guid.Empty, "Banque " + Guid.NewGuid().ToString("N")[..4], "BQ", true);
        var file = await files.SaveFileAsync(new SaveCreditFileDto
        {
            ApartmentId = apartment, ClientId = client.Id, BankId = bank.Id, RequestedAmount = 6_000_000m, PersonalContribution = 4_000_000m
        });
        await files.DepositAsync(file.Id, DateTime.Today);
        // Approved for 6 000 000; the plan below splits it as 2 000 000 + 4 000 000.
        await files.ApproveAsync(file.Id, DateTime.Today, 6_000_000m);

        var detail = await Loaded((CreditFileDetailViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(CreditFileDetailViewModel), new CreditFileDetailContext(file.Id))!);
        Assert.True(detail.HasPlanSection);
        await detail.BeginPlanCommand.Execute();
        detail.PlanRows[0].Label = "Signature";
        // "abc" is not an amount, so saving fails and no tranches are made.
        detail.PlanRows[0].AmountText = "abc";
        await detail.SavePlanCommand.Execute();
        Assert.True(detail.IsShowSaveError);
        Assert.False(detail.HasTranches);

        detail.PlanRows[0].AmountText = "2000000";
        await detail.AddPlanRowCommand.Execute();
        detail.PlanRows[1].Label = "Dalle";
        detail.PlanRows[1].AmountText = "4000000";
        // The second row waits on the slab milestone, which is why its tranche is expected to
        // await it.
        detail.PlanRows[1].Milestone = Assert.Single(detail.Milestones, m => m.Id == slab.Id);
        // The view is shown before saving so the tranche rows exist in the visual tree for the
        // pointer clicks; the tall window fits both.
        var view = Assert.IsAssignableFrom<Control>(Apps.Startup.AppBootstrapper.Views.TryCreateViewFor(typeof(CreditFileDetailViewModel)));
        view.DataContext = detail;
        var window = new Window { Content = view, Width = 1000, Height = 1600 };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        await detail.SavePlanCommand.Execute();
        await Until(() => detail.Tranches.Count == 2);
        Assert.True(detail.Tranches[1].IsAwaitingMilestone);

        // The first tranche is disbursed with the pointer: its ⋮ menu's item, then the inline form's Confirm.
        var tranche = detail.Tranches[0];
        TrancheItemView item = null;
        // Waits until the tranche's item view exists and has been laid out with a width, so a
        // click can land on it.
        await Until(() => (item = window.GetVisualDescendants().OfType<TrancheItemView>().FirstOrDefault(t => t.DataContext == tranche)) is { Bounds.Width: > 0 });
        // Click comes from PointerInput and clicks the row's ⋮ control inside the window.
        Click(window, item.GetVisualDescendants().OfType<RowActions>().Single());
        ToolbarAction disburse = null;
        // The first effectively visible ToolbarAction in the opened menu is taken as the disburse
        // item, waiting until it is laid out.
        await Until(() => (disburse = item.GetVisualDescendants().OfType<RowActions>().Single().Actions.GetVisualDescendants().OfType<ToolbarAction>()
            .FirstOrDefault(a => a.IsEffectivelyVisible)) is { Bounds.Width: > 0 });
        // The click is sent to the action's own visual root, which can be a TopLevel other than
        // the window when the menu shows apart from it.
        Click((TopLevel)disburse.GetVisualRoot(), disburse);
        await Until(() => tranche.IsDisbursing);
        Dispatcher.UIThread.RunJobs();
        // The inline form's confirm is the first visible button with the "Primary" class inside
        // the tranche's item.
        Click(window, item.GetVisualDescendants().OfType<Button>().First(b => b.Classes.Contains("Primary") && b.IsEffectivelyVisible));
        // Disbursing keeps two tranches and marks the first as disbursed.
        await Until(() => detail.Tranches.Count == 2 && detail.Tranches[0].IsDisbursed);
        window.Close();
    }

    // An employee made in the editor lists on the employees page; one without name is refused
    [AvaloniaFact]
    public async Task An_employee_is_created_and_listed_and_one_without_name_is_refused()
    {
        await SignedIn.MasterAsync();
        var last = "Meziane" + Guid.NewGuid().ToString("N")[..4];
        var editor = await Loaded((AddEditEmployeeViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(AddEditEmployeeViewModel), new EmployeeEditorContext(null))!);
        // Saving an empty editor leaves a message and saves nothing.
        await editor.SaveCommand.Execute();
        Assert.True(editor.HasMessage);

        editor.FirstName = "Samir";
        editor.LastName = last;
        editor.Position = "Conducteur de travaux";
        // Clearing the message lets the next check see only the second save's outcome.
        editor.Message = null;
        await editor.SaveCommand.Execute();
        Assert.False(editor.HasMessage, editor.Message);

        var page = await Loaded(ApplicationServiceProvider.CreateInstance<EmployeesViewModel>());
        page.Search = last;
        // The tagged last name narrows the list to this one employee.
        await Until(() => page.Employees.Count == 1);
        await Quiet(page);
        var row = Assert.Single(page.Employees);
        Assert.Equal("Conducteur de travaux", row.Position);

        var window = new Window { Content = new EmployeesPage { DataContext = page, ViewModel = page } };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        window.Close();
    }

    // The employee record takes a pay rate change, refuses one without amounts, and suspends then reactivates
    [AvaloniaFact]
    public async Task The_employee_record_keeps_pay_rate_changes_and_the_status()
    {
        await SignedIn.MasterAsync();
        var employee = await Service<IEmployeeService>().SaveAsync(new SaveEmployeeDto
        {
            FirstName = "Yacine", LastName = "Bouzid" + Guid.NewGuid().ToString("N")[..4], HiredAt = DateTime.Today.AddYears(-1), AnnualLeaveDays = 30
        });
        var entityUi = ApplicationServiceProvider.ResolveService<IEntityUi>();
        Assert.True(entityUi.CanOpen("employee"));
        var record = await Loaded((EmployeeDetailViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(EmployeeDetailViewModel), new EmployeeDetailContext(employee.Id))!);

        await record.AddRateCommand.Execute();
        // Without amounts nothing is added to the rates.
        Assert.Empty(record.Rates);

        // A salary of 85 000 and a daily rate of 4 500, entered as text.
        record.RateSalaryText = "85000";
        record.RateDailyText = "4500";
        await record.AddRateCommand.Execute();
        await Until(() => record.Rates.Count == 1);

        await record.SuspendCommand.Execute();
        // The record reloads the employee after each status change, so Until waits for the new
        // status.
        await Until(() => record.Employee?.Status == EmployeeStatus.Suspended);
        await record.ReactivateCommand.Execute();
        await Until(() => record.Employee?.Status == EmployeeStatus.Active);
    }

    // A leave request waits on the leave page and is approved there
    [AvaloniaFact]
    public async Task A_leave_request_waits_on_the_leave_page_and_is_approved_there()
    {
        await SignedIn.MasterAsync();
        var employee = await Service<IEmployeeService>().SaveAsync(new SaveEmployeeDto
        {
            FirstName = "Nadia", LastName = "Slimani" + Guid.NewGuid().ToString("N")[..4], HiredAt = DateTime.Today.AddYears(-2),
            AnnualLeaveDays = 30
        });
        var leaves = Service<ILeaveService>();
        var type = (await leaves.GetTypesAsync()).First();
        var start = DateTime.Today.AddDays(10);
        var validations = Service<Validations.IValidationService>();
        var adminRole = await AdminRoleAsync();
        // A LeaveRequest rule with threshold 0 is turned on, so a request by someone other than
        // the administrator waits for a decision; it is turned off again in finally.
        await validations.SaveRuleAsync(Validations.ValidationActType.LeaveRequest, 0m, true, adminRole, true);
        var admin = AppSession.UserId;
        LeaveDto leave;
        try
        {
            AppSession.UserId = SellerUserId;
            // A three-day span from ten days ahead, asked for as SellerUserId.
            leave = await leaves.RequestAsync(employee.Id, type.Id, start, start.AddDays(2));
        }
        finally
        {
            AppSession.UserId = admin;
            await validations.SaveRuleAsync(Validations.ValidationActType.LeaveRequest, 0m, true, adminRole, false);
        }

        var page = await Loaded(ApplicationServiceProvider.CreateInstance<LeavesViewModel>());
        // The loaded page lists the waiting request straight away, and the administrator may
        // decide it.
        var row = Assert.Single(page.Pending, l => l.Dto.Id == leave.Id);
        Assert.True(row.CanDecide);
        await page.ApproveCommand.Execute(row);

        Assert.DoesNotContain(page.Pending, l => l.Dto.Id == leave.Id);
        // The employee is new, so this approved leave is the only one.
        Assert.Equal(LeaveStatus.Approved, (await leaves.GetLeavesAsync(employee.Id)).Single().Status);
    }

    // A leave cancelled mid-way gives back its days after today; a public holiday of its elapsed
    // part was never taken, and the employee stays absent up to today
    [AvaloniaFact]
    public async Task A_leave_cancelled_mid_way_gives_back_the_days_after_today_and_no_holiday()
    {
        await SignedIn.MasterAsync();
        var employee = await Service<IEmployeeService>().SaveAsync(new SaveEmployeeDto
        {
            FirstName = "Karim", LastName = "Ait" + Guid.NewGuid().ToString("N")[..4], HiredAt = DateTime.Today.AddYears(-2),
            AnnualLeaveDays = 30
        });
        var leaves = Service<ILeaveService>();
        var type = (await leaves.GetTypesAsync()).First();
        var holidays = Service<IPublicHolidayService>();
        // A holiday yesterday, named after the employee so it can be told apart; it is deleted in
        // finally so it does not change other tests' day counts.
        var holiday = await holidays.SaveAsync(Guid.Empty, DateTime.Today.AddDays(-1), "Férié " + employee.LastName, false);
        try
        {
            // The leave covers five dates, today−2 to today+2; leaving out the holiday on today−1
            // gives the 4 days asserted.
            var leave = await leaves.RecordAsync(employee.Id, type.Id, DateTime.Today.AddDays(-2), DateTime.Today.AddDays(2));
            Assert.Equal(4m, leave.Days);

            // Taken: two days before tomorrow, the holiday left out; the two after today come back.
            Assert.Equal(2m, (await leaves.CancelAsync(leave.Id)).RefundedDays);
            // Today lies in the part already used up, so the employee stays absent today but not
            // tomorrow.
            Assert.True(await leaves.IsAbsentAsync(employee.Id, DateTime.Today));
            Assert.False(await leaves.IsAbsentAsync(employee.Id, DateTime.Today.AddDays(1)));
        }
        finally
        {
            await holidays.DeleteAsync(holiday.Id);
        }
    }

    /// <summary>
    /// The documents the jobs open: the OS opener (xdg-open) is a script that notes each path it is given.
    /// </summary>
    private static readonly Lazy<string> OpenerLog = new(() =>
    {
        var folder = Directory.CreateTempSubdirectory("cytavex-opener-").FullName;
        var log = Path.Combine(folder, "opened.log");
        var script = Path.Combine(folder, "xdg-open");
        System.IO.File.WriteAllText(script, $"#!/bin/sh\necho \"$1\" >> '{log}'\n");
        System.IO.File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        Environment.SetEnvironmentVariable("PATH", folder + ":" + Environment.GetEnvironmentVariable("PATH"));
        return log;
    });

    /// <summary>
    /// The number of paths opened so far, 0 until the first document is opened.
    /// </summary>
    private static int OpenedCount() => System.IO.File.Exists(OpenerLog.Value) ? System.IO.File.ReadAllLines(OpenerLog.Value).Length : 0;

    /// <summary>Runs <paramref name="job"/> and returns the text of the document it opened.</summary>
    private static async Task<string> OpenedByAsync(Func<Task> job)
    {
        // Counting first lets the new path be read at index before, whatever earlier tests have
        // opened.
        var before = OpenedCount();
        await job();
        await Until(() => OpenedCount() > before);
        // The path in the log must point to a file that exists.
        var path = System.IO.File.ReadAllLines(OpenerLog.Value)[before];
        Assert.True(System.IO.File.Exists(path), path);
        // A PDF is made from the HTML written beside it.
        return await System.IO.File.ReadAllTextAsync(Path.ChangeExtension(path, ".html"));
    }

    private static async Task<CreditFileDto> CreditFileAsync(Guid apartment, Guid client)
    {
        var files = Service<ICreditFileService>();
        var bank = await files.SaveBankAsync(Guid.Empty, "Banque " + Guid.NewGuid().ToString("N")[..4], "BQ", true);
        var file = await files.SaveFileAsync(new SaveCreditFileDto
        {
            ApartmentId = apartment, ClientId = client, BankId = bank.Id, RequestedAmount = 6_000_000m, PersonalContribution = 3_500_000m
        });
        // Adds a "Fiches de paie" document and returns the file as it stands after that; the
        // reminder letter test looks for this name.
        return await files.AddDocumentAsync(file.Id, "Fiches de paie", 7);
    }

    // A mortgage declared in the registry lists there; its release is refused without the bank's
    // acknowledgement and, with it, the mortgage shows released
    [AvaloniaFact]
    public async Task A_mortgage_is_declared_and_released_only_with_its_acknowledgement()
    {
        await SignedIn.MasterAsync();
        var (project, _, _) = await UnitAndClientAsync();
        var beneficiary = "Banque " + Guid.NewGuid().ToString("N")[..6];
        var registry = await Loaded(ApplicationServiceProvider.CreateInstance<MortgageRegistryViewModel>());
        registry.SelectedProject = registry.Projects.Single(p => p.Id == project);
        registry.Beneficiary = beneficiary;
        // "0" cannot be saved; "50 000 000", with spaces, is read as an amount.
        registry.AmountText = "0";
        Assert.False(registry.CanSave);
        registry.AmountText = "50 000 000";
        Assert.True(registry.CanSave);
        await registry.SaveCommand.Execute();
        var row = Assert.Single(registry.Rows, r => r.BeneficiaryName == beneficiary);
        Assert.True(row.IsActive);

        await registry.BeginReleaseCommand.Execute(row);
        Assert.True(row.IsReleasing);
        // Confirming without the bank's document leaves the MortgageReleaseNeedsDocument message
        // and the mortgage active.
        await registry.ConfirmReleaseCommand.Execute(row);
        Assert.Equal(LanguageLocalizer.Instance["MortgageReleaseNeedsDocument"], registry.Message);
        Assert.True(registry.Rows.Single(r => r.Dto.Id == row.Dto.Id).IsActive);

        // The acknowledgement as the registry's picker uploads it.
        var scan = await Service<global::CytaVex.Files.IFilesService>().UploadFile("mainlevee.pdf", "%PDF-1.4"u8.ToArray());
        // The release goes through the service with the uploaded scan's id, and the registry is
        // built again to read the new state.
        await Service<IMortgageService>().ReleaseAsync(row.Dto.Id, DateTime.Today, scan.Id, MortgageReleaseReason.Sale);
        registry = await Loaded(ApplicationServiceProvider.CreateInstance<MortgageRegistryViewModel>());
        var released = registry.Rows.Single(r => r.Dto.Id == row.Dto.Id);
        Assert.False(released.IsActive);
        Assert.NotEmpty(released.ReleasedText);
    }

    // A resolved reserve is counted for its programme and the clearance report opens with it
    [AvaloniaFact]
    public async Task The_clearance_report_counts_the_resolved_reserves_and_opens()
    {
        await SignedIn.MasterAsync();
        var (project, apartment, client) = await UnitAndClientAsync();
        var reserves = Service<IReserveAppService>();
        var reserve = await reserves.SaveAsync(new SaveReserveDto
        {
            ProjectId = project, PropertyId = apartment, PropertyLabel = "A1", ClientId = client.Id,
            Location = "Séjour", Description = "Plinthe décollée", Severity = ReserveSeverity.Minor
        });
        // A resolution note of a single space is refused with AppException; the next call with a
        // real note resolves it.
        await Assert.ThrowsAsync<global::CytaVex.Domain.AppException>(() => reserves.ResolveAsync(reserve.Id, DateTime.Today, " "));
        await reserves.ResolveAsync(reserve.Id, DateTime.Today, "Plinthe recollée");

        var report = await Loaded((ClearanceReportViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(ClearanceReportViewModel), new ClearanceReportContext(project))!);
        // The programme is new, so its only resolved reserve is this one.
        await Until(() => report.ResolvedCount == 1);
        // The report is checked through the HTML written next to the opened document.
        var html = await OpenedByAsync(async () => await report.GenerateCommand.Execute());
        Assert.False(report.HasError, report.Error);
        Assert.Contains("Plinthe décollée", html);
    }

    // The daily pass raises one follow-up for a file whose pieces are late, updates it on the next
    // run, and the file's record prints the reminder letter
    [AvaloniaFact]
    public async Task The_reminder_pass_chases_a_file_with_late_pieces_and_the_record_prints_the_letter()
    {
        await SignedIn.MasterAsync();
        var (_, apartment, client) = await UnitAndClientAsync();
        var file = await CreditFileAsync(apartment, client.Id);
        // CreationTime is set back 20 days directly in the database so the file's pieces count as
        // late for the reminder pass.
        using (var scope = ApplicationServiceProvider.Provider.CreateScope())
            await scope.ServiceProvider.GetRequiredService<PlatformDbContext>().Set<CreditFile>().Where(f => f.Id == file.Id)
                .ExecuteUpdateAsync(set => set.SetProperty(f => f.CreationTime, DateTime.Now.AddDays(-20)));

        // The first pass creates at least one follow-up, as other late files may also get one; the
        // second updates instead of creating.
        var first = await Service<ICreditReminderService>().GenerateAsync();
        Assert.True(first.Created >= 1);
        var second = await Service<ICreditReminderService>().GenerateAsync();
        Assert.True(second.Updated >= 1);
        Assert.Equal(0, second.Created);

        var detail = await Loaded((CreditFileDetailViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(CreditFileDetailViewModel), new CreditFileDetailContext(file.Id))!);
        // The record offers the reminder once a follow-up exists; the letter must name the missing
        // document.
        Assert.True(detail.CanRemind);
        var letter = await OpenedByAsync(async () => await detail.ReminderLetterCommand.Execute());
        Assert.Contains("Fiches de paie", letter);
    }

    // The employee record prints the work certificate
    [AvaloniaFact]
    public async Task The_employee_record_prints_the_work_certificate()
    {
        await SignedIn.MasterAsync();
        var last = "Kaci" + Guid.NewGuid().ToString("N")[..4];
        var employee = await Service<IEmployeeService>().SaveAsync(new SaveEmployeeDto
        {
            FirstName = "Amel", LastName = last, Position = "Comptable", HiredAt = DateTime.Today.AddYears(-3), AnnualLeaveDays = 30
        });
        var record = await Loaded((EmployeeDetailViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(EmployeeDetailViewModel), new EmployeeDetailContext(employee.Id))!);
        // The certificate must open without a message and name the employee.
        var certificate = await OpenedByAsync(async () => await record.WorkCertificateCommand.Execute());
        Assert.False(record.HasMessage, record.Message);
        Assert.Contains(last, certificate);
    }

    // An expense is recorded in its form (one without amount is refused), its link opens the
    // employee's record, and the month's statement lists it
    [AvaloniaFact]
    public async Task An_expense_is_recorded_and_listed_on_the_month_statement()
    {
        await SignedIn.MasterAsync();
        var employee = await Service<IEmployeeService>().SaveAsync(new SaveEmployeeDto
        {
            FirstName = "Rachid", LastName = "Ouali" + Guid.NewGuid().ToString("N")[..4], HiredAt = DateTime.Today.AddYears(-1), AnnualLeaveDays = 30
        });
        var form = await Loaded(ApplicationServiceProvider.CreateInstance<AddExpenseViewModel>());
        form.SelectedEmployee = form.Employees.Single(e => e.Id == employee.Id);
        form.Note = "Carburant visite chantier";
        await form.SaveCommand.Execute();
        // Saving with no amount leaves the ExpenseNeedsAmount message.
        Assert.Equal(LanguageLocalizer.Instance["ExpenseNeedsAmount"], form.Message);
        // "1 500", with a space, is read as 1 500.
        form.AmountText = "1 500";
        // Clearing the message lets HasMessage reflect only the second save.
        form.Message = string.Empty;
        await form.SaveCommand.Execute();
        Assert.False(form.HasMessage, form.Message);

        var expense = Assert.Single(await Service<IExpenseService>().GetExpensesAsync(employeeId: employee.Id));
        Assert.Equal(1_500m, expense.Amount);
        object shown = null;
        // Catches the view model of each opened sliding content; the handler is removed in finally
        // since the service is shared.
        EventHandler<Apps.MVVM.Models.SlidingContent> seen = (_, content) => shown = content.ContentVm;
        SlidingContentService.Instance.OpenSlidingContentEvent += seen;
        try
        {
            // The expense link must open the employee's record; the open task is awaited only
            // after that content is closed.
            var opening = ApplicationServiceProvider.ResolveService<IEntityUi>().OpenDetailAsync(new EntityRef(ExpenseUiProvider.Expense, expense.Id));
            await Until(() => shown is EmployeeDetailViewModel);
            SlidingContentService.Instance.CloseSlidingContent((EmployeeDetailViewModel)shown);
            await opening;
        }
        finally
        {
            SlidingContentService.Instance.OpenSlidingContentEvent -= seen;
        }

        // The statement is asked for the year and month of the expense's own date, so it must list
        // the expense.
        var statement = await OpenedByAsync(() =>
            Service<IExpenseStatementDocumentService>().OpenAsync(employee.Id, expense.Date.Year, expense.Date.Month));
        Assert.Contains("Carburant visite chantier", statement);
    }
}
