/*
 * Drives the programme page and its tabs end to end in a headless Avalonia session. Each test
 * signs in, creates a programme and its lots through the application services, builds either one
 * tab's view model or the whole page through the service provider, runs its commands, and then
 * checks both the view model and what the services return afterwards. Settle and Until pump the UI
 * dispatcher in 25 ms steps so that background loads and reactive filters finish before any
 * assertion runs. Printing is observed through a fake opener script placed first on PATH, whose
 * log OpenedByAsync reads. Export goes through a storage provider factory built from DispatchProxy
 * answers, and the application lifetime is swapped by reflection only for the length of the
 * export.
 */
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Platform;
using Avalonia.Platform.Storage;
using Avalonia.VisualTree;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.Tests;
using CytaVex.Carriers;
using CytaVex.Enums;
using CytaVex.Modules.Promotions.ViewModels.Project;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Locals;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Purchases;
using CytaVex.Modules.Promotions.Views.Project;
using CytaVex.Projects;
using CytaVex.Projects.Blocs.Floors.Appartments;
using CytaVex.Projects.Dtos;
using CytaVex.Projects.Premises;
using CytaVex.Projects.Premises.Dtos;
using CytaVex.Purchases;
using CytaVex.Suppliers;
using ReactiveUI;

namespace CytaVex.Modules.Promotions.Tests;

/// <summary>Jobs of the programme page, through its tabs' view models as the page joins them.</summary>
public class ProjectPageJobTests
{
    /// <summary>
    /// Resolves from the same provider the program uses, so data a service creates here is visible
    /// to the view models the tests build afterwards.
    /// </summary>
    private static T Service<T>() => ApplicationServiceProvider.ResolveService<T>();

    /// <summary>
    /// Each round runs the pending UI jobs and then sleeps 25 ms, so the default 40 rounds give
    /// background work about one second; unlike Until, it waits the full time and asserts nothing.
    /// </summary>
    private static async Task Settle(int rounds = 40)
    {
        for (var i = 0; i < rounds; i++) { Dispatcher.UIThread.RunJobs(); await Task.Delay(25); }
    }

    private static async Task Until(Func<bool> done)
    {
        // Polls at most 200 times at 25 ms each, about five seconds, pumping the dispatcher every
        // time, and stops as soon as the condition holds.
        for (var i = 0; i < 200 && !done(); i++) { Dispatcher.UIThread.RunJobs(); await Task.Delay(25); }
        // The condition is checked once more after the loop, so a timeout fails the test instead
        // of letting it go on silently.
        Assert.True(done());
    }

    /// <summary>
    /// Creates a programme with no blocs, in progress and dated today; each test then adds its
    /// premises, parkings or orders through their own services.
    /// </summary>
    private static Task<GetProjectDto> NewProjectAsync(string name) =>
        Service<IProjectAppService>().CreateAsync(new CreateProjectDto
        {
            Name = name, Address = "8 avenue des Pins", Blocs = [],
            CurrentProjectStatus = ProjectStatus.InProgress, ProjectDate = DateTime.Today
        });

    /// <summary>
    /// Creating an apartment needs a type id and a facade id; the name suffix keeps each test's
    /// reference rows apart.
    /// </summary>
    private static async Task<(Guid Type, Guid Facade)> TypeAndFacadeAsync(string name)
    {
        var type = await Service<CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.IApartmentTypeAppService>()
            .CreateAsync(new CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.Dtos.CreateApartmentTypeDto { Name = "F4 " + name });
        var facade = await Service<CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.IApartmentFacadeAppService>()
            .CreateAsync(new CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos.CreateApartmentFacadeDto { Name = "Sud " + name });
        return (type.Id, facade.Id);
    }

    private static async Task<ProjectViewModel> OpenPageAsync(GetProjectDto project)
    {
        // The master page becomes the page's second constructor argument; Settle(80) gives the
        // sign-in's background passes about two seconds before the page starts its own load.
        var master = await SignedIn.MasterAsync();
        await Settle(80);
        // CreateInstance lets the container supply the services and takes the project and master
        // as the remaining constructor arguments.
        var page = (ProjectViewModel)ApplicationServiceProvider.CreateInstance(typeof(ProjectViewModel), project, master);
        // IsLoaded only says the load ended, so the Settle that follows lets the tabs fed by it
        // finish their updates, and a null LoadErrorText then shows the load did not fail.
        await Until(() => page.IsLoaded);
        await Settle();
        Assert.Null(page.LoadErrorText);
        return page;
    }

    // The page, built in code, shows its tabs; the buyers tab lists a reserved lot with its client; the documents tab keeps a file
    [AvaloniaFact]
    public async Task The_programme_page_shows_its_tabs_its_buyers_and_keeps_a_document()
    {
        await SignedIn.MasterAsync();
        var project = await NewProjectAsync("Domaine des Acacias");
        var client = await Service<CytaVex.Clients.IClientAppService>()
            .CreateAsync(new CytaVex.Clients.Dtos.CreateClientDto { FirstName = "Karim", LastName = "Haddad", Phone = "0550000011" });
        var premises = Service<IPremiseAppService>();
        // L-01 is reserved and has a client, while L-02 has neither, which is why the buyers tab
        // must list L-01 alone.
        await premises.CreateAsync(new CreatePremiseDto { Name = "L-01", ProjectId = project.Id, Size = 60, TotalPrice = 50000, Status = Status.Reserved, ClientId = client.Id });
        await premises.CreateAsync(new CreatePremiseDto { Name = "L-02", ProjectId = project.Id, Size = 60, TotalPrice = 50000 });

        var page = await OpenPageAsync(project);
        // Only the premise with a buyer is listed.
        var buyer = Assert.Single(page.ProjectClientTabViewModel.ClientsList);
        // Tuple equality checks the name and the client id in one assertion.
        Assert.Equal(("L-01", client.Id), (buyer.Name, buyer.ClientId));

        var documents = page.ProjectDocumentTabViewModel;
        Assert.False(documents.HasFiles);
        // The document is given as a file name and raw bytes; afterwards FileList holds exactly
        // that one name and HasFiles is no longer false.
        await documents.AddDocumentAsync("permis.pdf", [1, 2, 3]);
        Assert.Equal(["permis.pdf"], documents.FileList.Select(f => f.FileName));

        // Putting the page in a shown window makes its XAML build and bind; one RunJobs pass is
        // enough for the named tabs to receive their DataContext.
        var view = new ProjectPage { DataContext = page };
        var window = new Window { Content = view };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        // Assert.Same checks that the view binds each named tab to the very view model instance
        // the page holds.
        Assert.Same(page.ProjectClientTabViewModel, view.FindControl<Control>("ClientTab")!.DataContext);
        Assert.Same(page.ProjectPurchasesTabViewModel, view.FindControl<Control>("PurchasesTab")!.DataContext);
        window.Close();
    }

    // From the apartments tab a bloc and a floor are added (not without a name), a price is applied to the available lots, the status filter keeps the chosen lots
    [AvaloniaFact]
    public async Task The_apartments_tab_adds_a_bloc_and_a_floor_applies_a_tariff_and_filters_by_status()
    {
        await SignedIn.MasterAsync();
        var project = await NewProjectAsync("Les Hauts de Ville");
        // The tab is built and loaded on its own with the programme id, without a page around it.
        var tab = (ProjectApartmentTabViewModel)ApplicationServiceProvider.CreateInstance(typeof(ProjectApartmentTabViewModel));
        await tab.LoadData(project.Id);

        // A name of only spaces is refused: the command runs, but no bloc target appears.
        tab.NewBlocName = "   ";
        await tab.AddBlocCommand.Execute();
        Assert.Empty(tab.BlocTargets);

        tab.NewBlocName = "B";
        await tab.AddBlocCommand.Execute();
        Assert.Equal(["B"], tab.BlocTargets.Select(b => b.Name));
        // Adding a floor needs a target bloc, and that bloc is taken from BlocTargets.
        tab.NewFloorBloc = tab.BlocTargets.Single();
        tab.NewFloorName = "RDC";
        await tab.AddFloorCommand.Execute();
        // The floor is read back through the bloc service, which proves it was stored and not only
        // shown in the tab.
        var floor = (await Service<CytaVex.Projects.Blocs.IBlocAppService>().GetBlocsByProjectIdAsync(project.Id)).Single().Floors.Single();
        Assert.Equal("RDC", floor.Name);

        var apartments = Service<IApartmentAppService>();
        var (type, facade) = await TypeAndFacadeAsync("Hauts");
        // One available and one sold lot, both priced 1000, show which statuses the tariff
        // touches.
        foreach (var (name, status) in new[] { ("B01", Status.Available), ("B02", Status.Sold) })
            await apartments.CreateAsync(new CytaVex.Projects.Blocs.Floors.Appartments.Dtos.CreateApartmentDto
            {
                Name = name, FloorId = floor.Id, Size = 100, Price = 1000, Status = status, ApartmentModes = [],
                ApartmentTypeId = type, ApartmentFacadeId = facade
            });
        // Applying 2500 raises B01, the available lot, to 2500, while B02, which is sold, keeps
        // its 1000.
        tab.TariffPrice = 2500;
        await tab.ApplyTariffCommand.Execute();
        var lots = await apartments.GetClientApartmentsByProjectIdAsync(project.Id);
        Assert.Equal(2500, lots.Single(a => a.Name == "B01").Price);
        Assert.Equal(1000, lots.Single(a => a.Name == "B02").Price);

        // Filtering on Sold leaves a single lot, so ActiveCount becomes 1 and only B02 stays
        // listed.
        tab.SelectedStatus = Status.Sold;
        await tab.FilterCommand.Execute();
        Assert.Equal(1, tab.ActiveCount);
        Assert.Equal(["B02"], tab.FilteredApartmentsList.Select(a => a.Name));
    }

    // A status count of the overview opens the apartments tab on that status: only the lots of that status are listed
    [AvaloniaFact]
    public async Task A_status_count_of_the_overview_filters_the_apartments_tab()
    {
        await SignedIn.MasterAsync();
        var (type, facade) = await TypeAndFacadeAsync("Sables");
        // Here the bloc, its floor and both lots are created together with the programme in a
        // single call.
        var project = await Service<IProjectAppService>().CreateAsync(new CreateProjectDto
        {
            Name = "Villa des Sables", Address = "4 rue du Port", CurrentProjectStatus = ProjectStatus.InProgress, ProjectDate = DateTime.Today,
            Blocs = [new CytaVex.Projects.Blocs.Dtos.CreateBlocDto { Name = "S", Floors = [new CytaVex.Projects.Blocs.Floors.Dtos.CreateFloorDto
            {
                Name = "1", Apartments = new[] { ("S01", Status.Available), ("S02", Status.Sold) }.Select(lot => new CytaVex.Projects.Blocs.Floors.Appartments.Dtos.CreateApartmentDto
                    { Name = lot.Item1, Size = 70, Price = 1100, Status = lot.Item2, ApartmentModes = [], ApartmentTypeId = type, ApartmentFacadeId = facade }).ToList()
            }] }]
        });
        var tab = (ProjectApartmentTabViewModel)ApplicationServiceProvider.CreateInstance(typeof(ProjectApartmentTabViewModel));
        await tab.LoadData(project.Id);
        // Before any filter both lots are listed, S01 first.
        Assert.Equal(["S01", "S02"], tab.FilteredApartmentsList.Select(a => a.Name));

        // The overview is created separately and is never handed the tab, yet after its command
        // and a Settle the tab's status and list have changed.
        var overview = (CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Overview.OverviewTabViewModel)
            ApplicationServiceProvider.CreateInstance(typeof(CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Overview.OverviewTabViewModel));
        await overview.OpenApartmentTabCommand.Execute(Status.Sold);
        // Settle gives the tab time to apply the new status and refilter on the dispatcher.
        await Settle();
        Assert.Equal(Status.Sold, tab.SelectedStatus);
        Assert.Equal(["S02"], tab.FilteredApartmentsList.Select(a => a.Name));
    }

    // The locals tab lists the programme's premises and filters them by status
    [AvaloniaFact]
    public async Task The_locals_tab_lists_the_programme_premises_and_filters_them()
    {
        await SignedIn.MasterAsync();
        var project = await NewProjectAsync("Galerie du Marché");
        var premises = Service<IPremiseAppService>();
        // L-02 is created before L-01, so the expected order L-01, L-02 shows that the list does
        // not keep the order of creation.
        await premises.CreateAsync(new CreatePremiseDto { Name = "L-02", ProjectId = project.Id, Size = 40, TotalPrice = 30000 });
        await premises.CreateAsync(new CreatePremiseDto { Name = "L-01", ProjectId = project.Id, Size = 50, TotalPrice = 35000, Status = Status.Sold });

        var tab = (ProjectLocauxTabViewModel)ApplicationServiceProvider.CreateInstance(typeof(ProjectLocauxTabViewModel));
        await tab.LoadData(project.Id);
        Assert.Equal(["L-01", "L-02"], tab.FilteredPremisesList.Select(p => p.Name));

        // Only the premise created as Sold passes the filter.
        tab.SelectedStatus = Status.Sold;
        await tab.FilterCommand.Execute();
        Assert.Equal(["L-01"], tab.FilteredPremisesList.Select(p => p.Name));

        var window = new Window { Content = new CytaVex.Modules.Promotions.Views.Project.Tabs.Locals.ProjectLocauxTab { DataContext = tab } };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        // A local's panel, as the program finds it for its view model, shows the local.
        var local = (CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Locals.LocalViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Locals.LocalViewModel), tab.FilteredPremisesList.Single(), project.Id);
        // TryCreateViewFor finds the view for a view model type in the bootstrapper's registry,
        // the same route the running program takes.
        var panel = (Control)CytaVex.Apps.Startup.AppBootstrapper.Views.TryCreateViewFor(local.GetType());
        Assert.IsType<CytaVex.Modules.Promotions.Views.Project.Tabs.Locals.LocalView>(panel);
        panel.DataContext = local;
        window.Content = panel;
        Dispatcher.UIThread.RunJobs();
        // The name is looked for in a TextBox, so the panel shows the local in an editable field.
        Assert.Contains(window.GetVisualDescendants().OfType<TextBox>(), t => t.Text == "L-01");
        // A parking's panel is found the same way.
        var parking = await Service<CytaVex.Projects.Parkings.IParkingAppService>().CreateAsync(
            new CytaVex.Projects.Parkings.Dtos.CreateParkingDto { Name = "P-07", ProjectId = project.Id, TotalPrice = 9000 });
        // The parking view model is given the parking read back by id rather than the create
        // result.
        var parkingVm = ApplicationServiceProvider.CreateInstance(typeof(CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Parkings.ParkingViewModel),
            await Service<CytaVex.Projects.Parkings.IParkingAppService>().GetAsync(parking.Id), project.Id);
        // Assert.IsType both checks the found view's type and returns it, so it can become the
        // window's content.
        window.Content = Assert.IsType<CytaVex.Modules.Promotions.Views.Project.Tabs.Parkings.ParkingView>(
            CytaVex.Apps.Startup.AppBootstrapper.Views.TryCreateViewFor(parkingVm.GetType()));
        ((Control)window.Content).DataContext = parkingVm;
        Dispatcher.UIThread.RunJobs();
        Assert.Contains(window.GetVisualDescendants().OfType<TextBox>(), t => t.Text == "P-07");
        window.Close();
    }

    // A lot's fiche and the programme's stacking plan are printed, and the grid is exported as CSV
    [AvaloniaFact]
    public async Task The_apartments_tab_prints_a_fiche_and_the_stacking_plan_and_exports_the_grid()
    {
        await SignedIn.MasterAsync();
        var (type, facade) = await TypeAndFacadeAsync("Horizon");
        var project = await Service<IProjectAppService>().CreateAsync(new CreateProjectDto
        {
            Name = "Tour Horizon", Address = "1 rue Haute", CurrentProjectStatus = ProjectStatus.InProgress, ProjectDate = DateTime.Today,
            Blocs = [new CytaVex.Projects.Blocs.Dtos.CreateBlocDto { Name = "H", Floors = [new CytaVex.Projects.Blocs.Floors.Dtos.CreateFloorDto
            {
                Name = "1", Apartments = [new CytaVex.Projects.Blocs.Floors.Appartments.Dtos.CreateApartmentDto { Name = "H101", Size = 90, Price = 1200, Status = Status.Available, ApartmentModes = [], ApartmentTypeId = type, ApartmentFacadeId = facade }]
            }] }]
        });
        var tab = (ProjectApartmentTabViewModel)ApplicationServiceProvider.CreateInstance(typeof(ProjectApartmentTabViewModel));
        await tab.LoadData(project.Id);
        // The lot is taken from the tab's own list, since the print command takes that row type.
        var lot = tab.FilteredApartmentsList.Single();
        // The tab's plan shows the bloc with its counts.
        var shown = new Window { Content = new CytaVex.Modules.Promotions.Views.Project.Tabs.Apartments.ProjectApartmentTab { DataContext = tab } };
        shown.Show();
        Dispatcher.UIThread.RunJobs();
        // A TextBlock carrying the bloc name shows that the plan inside the tab renders the bloc.
        Assert.Contains(shown.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "H");
        shown.Close();

        // Each print writes a document and opens it; OpenedByAsync waits for that opening and
        // returns the HTML that matches the opened path.
        var fiche = await OpenedByAsync(() => tab.PrintApartmentCommand.Execute(lot).ToTask());
        Assert.Contains("H101", fiche);
        var plan = await OpenedByAsync(() => tab.PrintPlanCommand.Execute().ToTask());
        Assert.Contains("H101", plan);

        // A fresh temporary folder keeps the exported CSV of each run apart from the others.
        var saveAs = Path.Combine(Directory.CreateTempSubdirectory("cytavex-export-").FullName, "lots.csv");
        // The locator's binding members are left out of Avalonia's reference assemblies.
        ((dynamic)typeof(Avalonia.AvaloniaLocator).GetProperty("CurrentMutable")!.GetValue(null)).Bind<IStorageProviderFactory>().ToConstant((IStorageProviderFactory)new SaveDialog(saveAs));
        var app = Avalonia.Application.Current!;
        // A shown main window gives the lifetime a window for the export to use.
        var main = new Window();
        main.Show();
        // The headless start sets no lifetime and refuses one afterwards, so its field is set.
        var lifetime = typeof(Avalonia.Application).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .Single(field => field.FieldType == typeof(IApplicationLifetime));
        // The previous value is kept and restored in finally, so tests that follow see the
        // lifetime unchanged even if the export throws.
        var before = lifetime.GetValue(app);
        lifetime.SetValue(app, new ClassicDesktopStyleApplicationLifetime { MainWindow = main });
        try { await tab.ExportCommand.Execute(); }
        finally { lifetime.SetValue(app, before); main.Close(); }
        // The file holds a header line and one row for the single lot, and that row begins with
        // the bloc, floor and lot name separated by semicolons.
        var lines = File.ReadAllLines(saveAs);
        Assert.Equal(2, lines.Length);
        Assert.StartsWith("H;1;H101;", lines[1]);
    }

    // The purchases tab sums the programme's orders, lists them with their state counts, and shows the supplier dues it carries
    [AvaloniaFact]
    public async Task The_purchases_tab_lists_the_programme_orders_and_supplier_dues()
    {
        await SignedIn.MasterAsync();
        var project = await NewProjectAsync("Cité des Arts");
        var supplier = await Service<ISupplierAppService>().CreateAsync(new Supplier { CompanyName = "Béton Express", Phone = "0550998877" });
        // One draft order line of 10 units at 1000 with 19 percent VAT.
        var order = await Service<IPurchaseOrderAppService>().SaveDraftAsync(new CreatePurchaseOrderDto
        {
            SupplierId = supplier.Id, ProjectId = project.Id, Subject = "Ciment",
            Lines = [new PurchaseOrderLineDto { Designation = "Ciment CPJ 45", Quantity = 10, UnitPrice = 1000m, VatRate = 19 }],
        });
        // The default chart of accounts is seeded before the purchase invoice draft is saved.
        await Service<CytaVex.Accounting.IAccountAppService>().SeedDefaultChartAsync();
        // The invoice is tied to the order through PurchaseOrderId, and its supplier reference is
        // the number the invoices section lists.
        await Service<CytaVex.Accounting.IInvoiceAppService>().SaveDraftAsync(new CytaVex.Accounting.SaveInvoiceDto
        {
            Direction = CytaVex.Accounting.InvoiceDirection.Purchase, SupplierReference = "BX-0417", PurchaseOrderId = order.Id,
            Lines = [new CytaVex.Accounting.InvoiceLineDto { Description = "Ciment, 1re livraison", Quantity = 1, UnitPrice = 5000m, VatRate = 19 }],
        });
        // The due is carried by the programme through a carrier reference made of the kind
        // "promotion" and the programme id.
        await Service<ISupplierDueAppService>().CreateAdHocAsync(new CreateAdHocDueDto
        {
            SupplierId = supplier.Id, Carrier = new CarrierRef("promotion", project.Id), Label = "Acompte grue", Amount = 4000m
        });

        var tab = (ProjectPurchasesTabViewModel)ApplicationServiceProvider.CreateInstance(typeof(ProjectPurchasesTabViewModel));
        await tab.LoadData(project.Id);
        Assert.Null(tab.LoadErrorText);
        Assert.Equal(["Ciment"], tab.OrdersSection.Orders.Select(o => o.Subject));
        // The status options carry counts: Draft counts the one order, Sent counts none.
        Assert.Equal(1, tab.OrdersSection.StatusOptions.Single(o => o.Value == PurchaseOrderStatus.Draft).Count);
        Assert.Equal(0, tab.OrdersSection.StatusOptions.Single(o => o.Value == PurchaseOrderStatus.Sent).Count);
        // The first section's label ends with its count in parentheses.
        Assert.EndsWith("(1)", tab.Sections[0].Text);
        var due = Assert.Single(tab.DuesSection.Dues);
        Assert.Equal("Acompte grue", due.Label);
        Assert.True(due.CanPay);
        // The draft invoice of the order is listed; the « issued » state or another reference leaves it out.
        var invoices = tab.InvoicesSection;
        Assert.Equal(["BX-0417"], invoices.Invoices.Select(i => i.Number));
        invoices.StateFilter = invoices.StateOptions.Single(o => o.Value == false);
        // Filter changes refresh the invoices asynchronously, so each outcome is awaited with
        // Until instead of read at once.
        await Until(() => !invoices.HasInvoices);
        invoices.StateFilter = invoices.StateOptions.Single(o => o.Value == true);
        invoices.SearchText = "AB-";
        await Until(() => !invoices.HasInvoices);
        // The lowercase fragment still finds BX-0417, so the search ignores case and matches part
        // of the number.
        invoices.SearchText = "bx-04";
        await Until(() => invoices.HasInvoices);

        // Filtering on another state leaves the order out.
        tab.OrdersSection.StatusFilter = tab.OrdersSection.StatusOptions.Single(o => o.Value == PurchaseOrderStatus.Sent);
        // The orders list also refreshes asynchronously after the status filter changes.
        await Until(() => tab.OrdersSection.Orders.Count == 0);

        // Showing the tab's view with this data checks that it builds and binds without throwing.
        var window = new Window { Content = new CytaVex.Modules.Promotions.Views.Project.Tabs.Purchases.ProjectPurchasesTab { DataContext = tab } };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        window.Close();
    }

    // The suppliers tab shows the programme's linked supplier
    [AvaloniaFact]
    public async Task The_suppliers_tab_lists_the_programme_linked_supplier()
    {
        await SignedIn.MasterAsync();
        var project = await NewProjectAsync("Parc des Amandiers");
        var supplier = await Service<ISupplierAppService>().CreateAsync(new Supplier { CompanyName = "Acier Plus", Phone = "0550776655" });
        // The link between the supplier and the programme is what the suppliers tab reads.
        await Service<CytaVex.Suppliers.SupplierProjects.ISupplierProjectAppService>().CreateAsync(
            new CytaVex.Suppliers.SupplierProjects.Dtos.CreateSupplierProjectDto { SupplierId = supplier.Id, ProjectId = project.Id, Date = DateTime.Today });

        var page = await OpenPageAsync(project);
        // Contains is used because the page may list other links; only this supplier's link is
        // required.
        Assert.Contains(page.ProjectSupplierTabViewModel.SupplierProjects, link => link.SupplierId == supplier.Id);
    }

    /// <summary>The OS opener (xdg-open) is a script that notes each path it is given.</summary>
    private static readonly Lazy<string> OpenerLog = new(() =>
    {
        // The lazy body runs once per test process, the first time Value is read, and the log is
        // only created by the first opening.
        var folder = Directory.CreateTempSubdirectory("cytavex-opener-").FullName;
        var log = Path.Combine(folder, "opened.log");
        // The script appends its first argument to the log, so every opening adds exactly one
        // line.
        File.WriteAllText(Path.Combine(folder, "xdg-open"), $"#!/bin/sh\necho \"$1\" >> '{log}'\n");
        // Without the execute bit the shell could not run the script.
        File.SetUnixFileMode(Path.Combine(folder, "xdg-open"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        // Putting the folder first on PATH makes the fake opener found before any real one, for
        // this process and the processes it starts.
        Environment.SetEnvironmentVariable("PATH", folder + ":" + Environment.GetEnvironmentVariable("PATH"));
        return log;
    });

    /// <summary>
    /// Reading Value installs the script if needed; a missing log means nothing has been opened
    /// yet, so the count is 0.
    /// </summary>
    private static int OpenedCount() => File.Exists(OpenerLog.Value) ? File.ReadAllLines(OpenerLog.Value).Length : 0;

    /// <summary>Runs <paramref name="job"/> and returns the HTML of the document it opened.</summary>
    private static async Task<string> OpenedByAsync(Func<Task> job)
    {
        // The count taken before the job is the index of the job's own line: with 3 lines already
        // logged, the job's path is line index 3.
        var before = OpenedCount();
        await job();
        await Until(() => OpenedCount() > before);
        // Only the extension of the opened path is swapped for .html, so the HTML beside whatever
        // file was opened is the one read.
        return await File.ReadAllTextAsync(Path.ChangeExtension(File.ReadAllLines(OpenerLog.Value)[before], ".html"));
    }

    /// <summary>
    /// The provider reports CanSave true and its save picker returns a file named after path;
    /// OpenWriteAsync creates or truncates that file, and every other member answers null or a
    /// default.
    /// </summary>
    private sealed class SaveDialog(string path) : IStorageProviderFactory
    {
        public IStorageProvider CreateProvider(TopLevel topLevel) => Answering<IStorageProvider>((name, _) => name switch
        {
            "get_CanSave" => true,
            "SaveFilePickerAsync" => Answering<IStorageFile>((member, _) => member switch
            {
                "get_Name" => Path.GetFileName(path),
                "get_Path" => new Uri(path),
                "OpenWriteAsync" => File.Create(path),
                _ => null
            }),
            _ => null
        });
    }

    /// <summary>An Avalonia storage interface (which user code may not implement) answered member by member.</summary>
    private static T Answering<T>(Func<string, object[], object> answer)
    {
        // DispatchProxy.Create builds an instance of a generated type that implements T and
        // derives from Answer; the answer function can only be set after creation.
        var proxy = System.Reflection.DispatchProxy.Create<T, Answer>();
        ((Answer)(object)proxy).On = answer;
        return proxy;
    }

    /// <summary>
    /// DispatchProxy needs a base class that is not sealed and has a parameterless constructor, so
    /// the answer is passed through a field instead of a constructor.
    /// </summary>
    public class Answer : System.Reflection.DispatchProxy
    {
        internal Func<string, object[], object> On;

        protected override object Invoke(System.Reflection.MethodInfo method, object[] args)
        {
            // Interface members arrive by method name, so properties are matched through accessor
            // names such as get_Name.
            var value = On(method.Name, args);
            var type = method.ReturnType;
            // A Task<T> result is made with Task.FromResult for that T, so the answer must be of
            // type T or null.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
                return typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(type.GetGenericArguments()[0]).Invoke(null, [value]);
            // A plain Task completes at once, and whatever the answer function returned is
            // ignored.
            if (type == typeof(Task)) return Task.CompletedTask;
            // A null answer becomes the default of a value type, false for a bool for example, and
            // stays null for void and reference types.
            return value ?? (type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null);
        }
    }
}
