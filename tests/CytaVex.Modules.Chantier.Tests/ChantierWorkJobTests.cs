/*
 * Takes the module's later jobs through pages, side panels and services: running tasks, ordering
 * supplies, the editors, weights and photos, budgets, minutes, receptions, time sheets, linking
 * sites, the dashboard and printed output. The helpers mirror the job tests: each view model gets
 * its own scope, Until pumps the UI thread while polling, and SiteAsync opens a uniquely named
 * site with a first phase. Editors opened from a page go through SlidingContentService. PanelAsync
 * listens to its event for the panel's view model and keeps the command's task so a test can wait
 * for it after saving. Some tests write rows straight into the database through a
 * PlatformDbContext taken from a scope. ChantierJobTests.Hold makes a stale answer arrive late.
 */
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Avalonia;
using Avalonia.Headless.XUnit;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Threading;
using CytaVex.Allocations;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Apps.Tests;
using CytaVex.Carriers;
using CytaVex.Chantier;
using CytaVex.EntityFrameworkCore;
using CytaVex.Hr;
using CytaVex.Modularity;
using CytaVex.Modules.Chantier.Services;
using CytaVex.Modules.Chantier.ViewModels;
using CytaVex.Modules.Purchases.ViewModels;
using CytaVex.Projects;
using CytaVex.Projects.Dtos;
using CytaVex.Purchases;
using CytaVex.Sav;
using CytaVex.Suppliers;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Projects.Blocs.Dtos;
using CytaVex.Projects.Blocs.Floors.Appartments;
using CytaVex.Projects.Blocs.Floors.Appartments.Dtos;
using CytaVex.Projects.Blocs.Floors.Dtos;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using static CytaVex.Apps.Tests.PrintedDocument;

namespace CytaVex.Modules.Chantier.Tests;

/// <summary>
/// The construction-site jobs past the first ones: driving tasks and ordering their
/// supplies, the phase and task editors, weights and photos, a property's works and budget, minutes
/// and receptions, time sheets, linking a standalone site, the dashboard, and the printed documents.
/// </summary>
public class ChantierWorkJobTests
{
    private static T Service<T>() => ApplicationServiceProvider.CreatePerCallService<T>();

    /// <summary>
    /// Resolved anew on every use, so each call runs on a scope of its own.
    /// </summary>
    private static IConstructionAppService Construction => Service<IConstructionAppService>();

    /// <summary>A view model built as the program builds it, on services of a scope of its own.</summary>
    private static T Create<T>(params object[] args) =>
        (T)ActivatorUtilities.CreateInstance(ApplicationServiceProvider.CreateScope().ServiceProvider, typeof(T), args);

    private static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 200 && !done(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
        Assert.True(done());
    }

    /// <summary>
    /// Returns the same view model once its load is done, so building and awaiting fit in one
    /// expression.
    /// </summary>
    private static async Task<T> Loaded<T>(T viewModel) where T : LazyLoadedViewModelBase
    {
        await Until(() => viewModel.IsLoaded);
        return viewModel;
    }

    /// <summary>
    /// The phase is the site's only one at first; tests book tasks, orders and weights to it.
    /// </summary>
    private static async Task<(CarrierRef Site, ConstructionPhaseDto Phase)> SiteAsync(string name)
    {
        var site = new CarrierRef("site", (await Construction.OpenSiteAsync(name + " " + Guid.NewGuid().ToString("N")[..4])).Id);
        return (site, await Construction.SavePhaseAsync(Guid.Empty, site, "Gros œuvre", 1));
    }

    /// <summary>Runs <paramref name="start"/> and hands over the sliding panel it opens with the run itself.</summary>
    private static async Task<(T Panel, Task Opening)> PanelAsync<T>(Func<Task> start) where T : class
    {
        // Filled by the event handler with the view model of the panel the command opened.
        object shown = null;
        EventHandler<SlidingContent> seen = (_, content) => shown = content.ContentVm;
        SlidingContentService.Instance.OpenSlidingContentEvent += seen;
        try
        {
            var opening = start();
            // Waiting also ends when the run finishes without a panel. A command that opens
            // nothing then fails the type check instead of timing out.
            await Until(() => shown is not null || opening.IsCompleted);
            return (Assert.IsType<T>(shown), opening);
        }
        finally
        {
            // Unsubscribed in every case: the service is a single shared instance, and a leftover
            // handler would keep catching later panels.
            SlidingContentService.Instance.OpenSlidingContentEvent -= seen;
        }
    }

    // A task blocked by another waits; forcing it needs a reason; done and cancelled tasks
    // leave the open count; the timeline shows the undated phase; the status filter narrows the list
    [AvaloniaFact]
    public async Task Tasks_are_started_forced_past_a_blocker_completed_and_cancelled_from_the_page()
    {
        await SignedIn.MasterAsync();
        var (site, phase) = await SiteAsync("Les Oliviers");
        var formwork = await Construction.SaveTaskAsync(new SaveConstructionTaskDto { PhaseId = phase.Id, Title = "Coffrage" });
        // The second task is blocked by the first through BlockedByTaskIds, so the site starts
        // with three open tasks, one of them blocked.
        await Construction.SaveTaskAsync(new SaveConstructionTaskDto { PhaseId = phase.Id, Title = "Ferraillage", BlockedByTaskIds = [formwork.Id] });
        await Construction.SaveTaskAsync(new SaveConstructionTaskDto { PhaseId = phase.Id, Title = "Nettoyage" });
        // The sites overview counts the open tasks of the site's phases.
        Assert.Equal(3, Assert.Single(await Construction.GetAllProgressAsync(), p => p.Carrier == site).OpenTaskCount);

        var page = Create<ConstructionTasksViewModel>(site);
        // Waits for the three rows as well as the load.
        await Until(() => page.IsLoaded && page.Tasks.Count == 3);
        ConstructionTaskRow Row(string title) => page.Tasks.Single(t => t.Title == title);

        Assert.True(Row("Ferraillage").IsBlocked);
        await page.StartCommand.Execute(Row("Ferraillage"));
        Assert.Contains("Coffrage", page.SaveErrorText);
        Assert.Equal(ConstructionTaskStatus.Todo, Row("Ferraillage").Dto.Status);

        // Forcing takes two steps. Begin marks the row as forcing, and Confirm without a reason is
        // refused; only with a reason does the task start, flagged as forced.
        await page.BeginForceCommand.Execute(Row("Ferraillage"));
        Assert.True(Row("Ferraillage").IsForcing);
        await page.ConfirmForceCommand.Execute(Row("Ferraillage"));
        Assert.Equal(LanguageLocalizer.Instance["ConstructionTaskForceNeedsReason"], page.SaveErrorText);
        Row("Ferraillage").ForceReasonInput = "Armatures livrées en avance";
        await page.ConfirmForceCommand.Execute(Row("Ferraillage"));
        Assert.Equal(ConstructionTaskStatus.InProgress, Row("Ferraillage").Dto.Status);
        Assert.True(Row("Ferraillage").IsForced);

        await page.StartCommand.Execute(Row("Coffrage"));
        // A task is started before it is completed; once done, its row can no longer be edited.
        await page.CompleteCommand.Execute(Row("Coffrage"));
        Assert.Equal(ConstructionTaskStatus.Done, Row("Coffrage").Dto.Status);
        Assert.False(Row("Coffrage").CanEdit);

        // Cancelling takes the same two steps with its own reason message, and the reason is then
        // shown on the row.
        await page.BeginCancelCommand.Execute(Row("Nettoyage"));
        await page.ConfirmCancelCommand.Execute(Row("Nettoyage"));
        Assert.Equal(LanguageLocalizer.Instance["ConstructionTaskCancelNeedsReason"], page.SaveErrorText);
        Row("Nettoyage").CancelReasonInput = "Confié au lot VRD";
        await page.ConfirmCancelCommand.Execute(Row("Nettoyage"));
        Assert.Equal("Confié au lot VRD", Row("Nettoyage").CancelReasonText);
        // Open tasks fall from 3 to 1: one done and one cancelled leave only the forced, running
        // task.
        Assert.Equal(1, (await Construction.GetProgressAsync(site)).OpenTaskCount);

        // The phase has no planned dates, so the timeline counts it as undated. The second toggle
        // hides the timeline again before the list is filtered.
        await page.ToggleTimelineCommand.Execute();
        Assert.True(page.IsTimelineVisible);
        Assert.Equal(1, page.Timeline.UndatedPhaseCount);
        await page.ToggleTimelineCommand.Execute();

        // Filtering on Cancelled leaves one row and counts one active filter.
        page.StatusFilter = page.StatusOptions.Single(o => o.Value == ConstructionTaskStatus.Cancelled);
        await Until(() => page.Tasks.Count == 1);
        Assert.Equal("Nettoyage", Assert.Single(page.Tasks).Title);
        Assert.Equal(1, page.ActiveFilterCount);
    }

    // A subcontracted task orders its supplies through the purchases' order editor, prefilled
    // with the site, the supplier and the task; the order then counts in the task's cost
    [AvaloniaFact]
    public async Task Ordering_supplies_from_a_task_opens_the_prefilled_order_editor_and_books_the_order_to_the_task()
    {
        await SignedIn.MasterAsync();
        var (site, phase) = await SiteAsync("Villa Atlas");
        // The supplier's text fields are given as empty strings, and its name gets a random
        // suffix.
        var supplier = await Service<ISupplierAppService>().CreateAsync(new Supplier
        {
            CompanyName = "Béton Plus " + Guid.NewGuid().ToString("N")[..4], Email = "", Phone = "", Website = "", CompanyAddress = "", CompanyCity = "", TagIds = "",
        });
        var task = await Construction.SaveTaskAsync(new SaveConstructionTaskDto { PhaseId = phase.Id, Title = "Dalle du RDC", SupplierId = supplier.Id });

        var page = Create<ConstructionTasksViewModel>(site);
        await Until(() => page.IsLoaded && page.Tasks.Count == 1);
        var row = Assert.Single(page.Tasks);
        // A task with a supplier can order its supplies.
        Assert.True(row.CanOrder);

        // The command's run is kept, because it finishes only after the order editor has saved.
        var (editor, opening) = await PanelAsync<AddEditPurchaseOrderViewModel>(() => page.OrderCommand.Execute(row).ToTask());
        await Loaded(editor);
        Assert.Equal(supplier.Id, editor.EditSupplier.Id);
        Assert.Equal("Dalle du RDC", editor.EditSubject);
        // The editor comes prefilled: the task's supplier, the task's title as subject, and the
        // site as carrier.
        Assert.Equal(site, editor.EditCarrier);
        // The supplier's framework contracts load beside the editor on its database context; the
        // save waits for them as a user's typing would.
        for (var i = 0; i < 12; i++)
        {
            // Twelve rounds of UI jobs with 25 ms pauses, about 0.3 s in all.
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
        // A new order starts with a single empty line to fill in.
        var line = Assert.Single(editor.Lines);
        line.Designation = "Béton B25";
        line.Quantity = 12;
        line.UnitPrice = 9_000m;
        // Worked through: 12 × 9,000 = 108,000 before tax, and 19 % VAT adds 20,520, for 128,520
        // including tax.
        line.VatRate = 19;
        await editor.SaveCommand.Execute();
        Assert.False(editor.HasEditorError, editor.EditorError);
        // Waiting for the order command lets the page book the order to the task before the
        // checks; the wait is capped at 20 seconds.
        await opening.WaitAsync(TimeSpan.FromSeconds(20));

        // The order is linked to the task, and the same total shows on the row as its committed
        // cost.
        var order = Assert.Single(await Construction.GetTaskOrdersAsync(task.Id));
        Assert.Equal(128_520m, order.TotalInclTax);
        Assert.True(row.HasCost);
        Assert.Equal(128_520m, row.Cost.CommittedInclTax);
    }

    // The phase editor needs a name and saves the planning and the weight; the task editor
    // needs a site, a phase and a title, refuses an end before the start, and saves the blockers
    // chosen when the task is edited
    [AvaloniaFact]
    public async Task The_phase_and_task_editors_check_their_fields_and_save_planning_weight_and_blockers()
    {
        await SignedIn.MasterAsync();
        var site = new CarrierRef("site", (await Construction.OpenSiteAsync("Résidence Cèdres " + Guid.NewGuid().ToString("N")[..4])).Id);

        // With no phase given, the editor adds a new one.
        var phaseEditor = Create<AddEditConstructionPhaseViewModel>(new ConstructionPhaseEditorContext(site, null, 1));
        // Confirming with no name shows the name message and saves nothing.
        await phaseEditor.ConfirmCommand.Execute();
        Assert.Equal(LanguageLocalizer.Instance["PhaseNeedsName"], phaseEditor.Error);
        phaseEditor.Name = "Terrassement";
        phaseEditor.PlannedStart = DateTime.Today;
        phaseEditor.PlannedEnd = DateTime.Today.AddDays(20);
        phaseEditor.Weight = 100;
        await phaseEditor.ConfirmCommand.Execute();
        Assert.False(phaseEditor.HasError, phaseEditor.Error);
        var phase = Assert.Single(await Construction.GetPhasesAsync(site));
        // The planned dates and the weight come back exactly as entered.
        Assert.Equal((DateTime.Today, DateTime.Today.AddDays(20), 100m), (phase.PlannedStart, phase.PlannedEnd, phase.Weight));

        // Given an existing phase, the editor renames it in place, and the site still has a single
        // phase.
        var renaming = Create<AddEditConstructionPhaseViewModel>(new ConstructionPhaseEditorContext(site, phase));
        renaming.Name = "Terrassement général";
        await renaming.ConfirmCommand.Execute();
        Assert.Equal("Terrassement général", Assert.Single(await Construction.GetPhasesAsync(site)).Name);

        // With neither site nor phase, the editor asks for a site and refuses to confirm without
        // one.
        var siteless = await Loaded(Create<AddEditConstructionTaskViewModel>(new ConstructionTaskEditorContext(null, null)));
        Assert.True(siteless.AsksForSite);
        await siteless.ConfirmCommand.Execute();
        Assert.Equal(LanguageLocalizer.Instance["ConstructionTaskNeedsSite"], siteless.Error);

        var taskEditor = await Loaded(Create<AddEditConstructionTaskViewModel>(new ConstructionTaskEditorContext(site, null)));
        // Given a site and no phase, the editor preselects the site's only phase.
        Assert.Equal(phase.Id, taskEditor.SelectedPhase.Id);
        await taskEditor.ConfirmCommand.Execute();
        Assert.Equal(LanguageLocalizer.Instance["ConstructionTaskNeedsTitle"], taskEditor.Error);
        taskEditor.TaskTitle = "Décapage";
        taskEditor.StartDate = DateTime.Today;
        // An end date the day before the start is refused; two days after the start passes.
        taskEditor.EndDate = DateTime.Today.AddDays(-1);
        await taskEditor.ConfirmCommand.Execute();
        Assert.True(taskEditor.HasError);
        taskEditor.EndDate = DateTime.Today.AddDays(2);
        await taskEditor.ConfirmCommand.Execute();
        Assert.False(taskEditor.HasError, taskEditor.Error);

        // A second task in the same phase, so that when it is edited the first one is offered as a
        // blocker.
        var second = await Loaded(Create<AddEditConstructionTaskViewModel>(new ConstructionTaskEditorContext(site, phase.Id)));
        second.TaskTitle = "Fouilles";
        await second.ConfirmCommand.Execute();
        var tasks = (await Construction.GetPagedAsync(new PagedConstructionTaskRequestDto { Carrier = site, MaxResultCount = 10 })).Items;
        var dig = tasks.Single(t => t.Title == "Fouilles");

        var editing = await Loaded(Create<AddEditConstructionTaskViewModel>(new ConstructionTaskEditorContext(site, phase.Id, dig)));
        // The candidate blockers, the phase's other tasks, fill in after the load, hence the wait.
        await Until(() => editing.Blockers.Count == 1);
        var blocker = Assert.Single(editing.Blockers);
        Assert.Equal("Décapage", blocker.Dto.Title);
        // Choosing the blocker and saving stores its id alone. The task then shows as blocked,
        // because the blocker isn't done.
        blocker.IsChosen = true;
        await editing.ConfirmCommand.Execute();
        Assert.False(editing.HasError, editing.Error);
        var saved = (await Construction.GetPagedAsync(new PagedConstructionTaskRequestDto { Carrier = site, MaxResultCount = 10 })).Items.Single(t => t.Title == "Fouilles");
        Assert.Equal([blocker.Id], saved.BlockedByTaskIds);
        Assert.True(saved.IsBlocked);
    }

    // The phases of a site left while they load are not listed under the site chosen since,
    // so a task is not saved into a phase of the other site
    [AvaloniaFact]
    public async Task The_task_editor_lists_the_phases_of_the_site_chosen_last()
    {
        await SignedIn.MasterAsync();
        var (left, _) = await SiteAsync("Les Tilleuls");
        var (chosen, chosenPhase) = await SiteAsync("Les Érables");
        // Only the left site's phase load is held.
        var hold = new ChantierJobTests.Hold((name, args) => name == nameof(IConstructionAppService.GetPhasesAsync) && (CarrierRef)args[0] == left);
        // The proxy given as an argument replaces the scope's construction service for this editor
        // only, and the empty context makes the editor ask for a site.
        var editor = await Loaded(Create<AddEditConstructionTaskViewModel>(hold.Over(Construction), new ConstructionTaskEditorContext(null, null)));

        // Two choices back to back: the left site's phase load waits, and the chosen site's goes
        // through.
        editor.SelectedCarrier = left;
        editor.SelectedCarrier = chosen;
        await Until(() => editor.SelectedPhase?.Id == chosenPhase.Id);
        // Released last, the stale phases must not replace the chosen site's phases or selection.
        await hold.ReleaseAsync();

        Assert.Equal(chosenPhase.Id, Assert.Single(editor.Phases).Id);
        Assert.Equal(chosenPhase.Id, editor.SelectedPhase?.Id);
    }

    // The instalments panel links a unit's instalment to a milestone; it falls due when the
    // milestone is reached, and only then does its fund-call letter print
    [AvaloniaFact]
    public async Task An_instalment_linked_to_a_milestone_falls_due_when_reached_and_its_fund_call_prints()
    {
        await SignedIn.MasterAsync();
        var tag = Guid.NewGuid().ToString("N")[..6];
        Guid type, facade;
        // An apartment needs a type and a facade; the first stored of each is taken in a scope
        // disposed right after.
        using (var scope = ApplicationServiceProvider.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<PlatformDbContext>();
            type = (await db.Set<ApartmentType>().FirstAsync()).Id;
            facade = (await db.Set<ApartmentFacade>().FirstAsync()).Id;
        }
        // A programme with one block, one floor and one unit, whose name carries the tag so the
        // test can find it again.
        var project = await Service<IProjectAppService>().CreateAsync(new CreateProjectDto
        {
            Name = "Résidence " + tag,
            Blocs = [new CreateBlocDto { Name = "A", Floors = [new CreateFloorDto { Name = "1", Apartments =
                [new CreateApartmentDto { Name = "A1-" + tag, Size = 100, Price = 100_000m, Status = Status.Available,
                    ApartmentTypeId = type, ApartmentFacadeId = facade, ApartmentModes = [] }] }] }]
        });
        var client = await Service<IClientAppService>().CreateAsync(new CreateClientDto
        {
            FirstName = "Samia", LastName = "Belkacem " + tag, Phone = "0661" + tag[..4], Email = "", Address = "", BirthPlace = ""
        });
        var instalment = Guid.NewGuid();
        // The unit's instalment is written straight into the database for the new client, under an
        // id the test keeps, as the latest schedule line.
        using (var scope = ApplicationServiceProvider.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<PlatformDbContext>();
            var unit = await db.Set<Apartment>().FirstAsync(a => a.Name == "A1-" + tag);
            db.Add(new ScheduleApartment { Id = instalment, ApartmentId = unit.Id, ClientId = client.Id, PaymentDate = DateTime.Today,
                Percentage = 30, Amount = 3_000_000m, PendingAmount = 3_000_000m, IsLatestSchedule = true });
            await db.SaveChangesAsync();
        }
        // The programme itself carries the phase and its milestone, dated today.
        var programme = new CarrierRef("promotion", project.Id);
        var phase = await Construction.SavePhaseAsync(Guid.Empty, programme, "Gros œuvre", 1);
        await Construction.SaveMilestoneAsync(Guid.Empty, phase.Id, "Dalle haute RDC", DateTime.Today);

        var page = Create<ConstructionTasksViewModel>(programme);
        await Until(() => page.IsLoaded && page.Milestones.Count == 1);
        var (panel, opening) = await PanelAsync<MilestoneInstalmentsViewModel>(() => page.ConfigureInstalmentsCommand.Execute(page.Milestones[0]).ToTask());
        await Loaded(panel);
        var row = Assert.Single(panel.Rows);
        // Linking the row with a 15-day payment term ties the instalment to the milestone.
        row.IsLinked = true;
        row.PaymentTermDays = 15;
        await panel.SaveCommand.Execute();
        Assert.False(panel.IsMessageAnError, panel.Message);
        await opening.WaitAsync(TimeSpan.FromSeconds(20));
        // After the panel's save, the page counts one instalment on the milestone.
        Assert.Equal(1, Assert.Single(page.Milestones).InstalmentCount);

        var awaiting = await Loaded(Create<MilestoneInstalmentsViewModel>(new MilestoneInstalmentsContext(project.Id, page.Milestones[0].Id, "Dalle haute RDC")));
        Assert.True(Assert.Single(awaiting.Rows).IsLinked);
        // Linked but not reached: the row cannot print, and asking to print gives an error
        // message.
        Assert.False(awaiting.Rows[0].CanPrint);
        await awaiting.PrintCommand.Execute(awaiting.Rows[0]);
        Assert.True(awaiting.IsMessageAnError);

        // Reaching the milestone today sets the due date to today plus the 15-day term.
        await page.ConfirmReachCommand.Execute(page.Milestones[0]);
        var due = await Loaded(Create<MilestoneInstalmentsViewModel>(new MilestoneInstalmentsContext(project.Id, page.Milestones[0].Id, "Dalle haute RDC")));
        Assert.Equal(DateTime.Today.AddDays(15), Assert.Single(due.Rows).Dto.DueDate);
        Assert.True(due.Rows[0].CanPrint);
        var printed = await PrintedAsync(() => due.PrintCommand.Execute(due.Rows[0]).ToTask());
        // The printed fund-call letter names the client.
        Assert.Contains("Belkacem " + tag, printed);
    }

    // The weights must make 100 % before they are saved, and then weigh the site's progress;
    // a phase's photos list with their picture and caption, and a photo cannot be dated ahead
    [AvaloniaFact]
    public async Task Phase_weights_must_make_a_hundred_and_photos_list_with_their_picture()
    {
        await SignedIn.MasterAsync();
        var (site, structure) = await SiteAsync("Les Jardins");
        // A second phase, so the weights are shared between two.
        var finishing = await Construction.SavePhaseAsync(Guid.Empty, site, "Second œuvre", 2);

        var weights = await Loaded(Create<PhaseWeightsViewModel>(new PhaseWeightsContext(site)));
        weights.Rows.Single(r => r.Id == structure.Id).Weight = 30;
        weights.Rows.Single(r => r.Id == finishing.Id).Weight = 60;
        // 30 + 60 = 90 is refused, with the sum quoted in the message, and the stored weights stay
        // at 0.
        await weights.SaveCommand.Execute();
        Assert.Equal(string.Format(LanguageLocalizer.Instance["PhaseWeightsSumErrorFormat"], "90"), weights.Message);
        Assert.Equal(0m, (await Construction.GetPhasesAsync(site))[0].Weight);
        weights.Rows.Single(r => r.Id == structure.Id).Weight = 40;
        // 40 + 60 = 100 saves.
        await weights.SaveCommand.Execute();
        await Construction.SetPhaseProgressAsync(structure.Id, 100);
        // With the 40-weight phase at 100 % and the other at 0 %, the site's progress is (40 × 100
        // + 60 × 0) / 100 = 40 %.
        Assert.Equal(40m, (await Construction.GetProgressAsync(site)).ProgressPercent);

        var photos = Service<IPhasePhotoService>();
        var png = new MemoryStream();
        // A 4 by 4 bitmap saved to the stream gives real image bytes for the photo.
        new WriteableBitmap(new PixelSize(4, 4), new Vector(96, 96), PixelFormat.Bgra8888, AlphaFormat.Premul).Save(png);
        // A photo dated tomorrow is refused, and the exception's message is the localization key.
        var future = await Assert.ThrowsAnyAsync<Exception>(() => photos.AddAsync(structure.Id, "dalle.png", png.ToArray(), DateTime.Today.AddDays(1)));
        Assert.Equal("PhasePhotoInTheFuture", future.Message);
        await photos.AddAsync(structure.Id, "dalle.png", png.ToArray(), DateTime.Today, "Dalle coulée");

        var panel = await Loaded(Create<PhasePhotosViewModel>(new PhasePhotosContext(structure.Id, structure.Name)));
        // The photos fill in after the panel's load, hence the second wait.
        await Until(() => panel.HasPhotos);
        var photo = Assert.Single(panel.Photos);
        Assert.Equal("Dalle coulée", photo.CaptionText);
        Assert.True(photo.HasImage);
    }

    // The works tab (as the listings open it) shows the phases and what the site commits;
    // a phase budget refuses a negative amount, then gives the gap; the budget prints
    [AvaloniaFact]
    public async Task A_property_works_tab_shows_budget_and_commitments_and_prints_the_budget()
    {
        await SignedIn.MasterAsync();
        var (site, phase) = await SiteAsync("Immeuble Horizon");
        var supplier = await Service<ISupplierAppService>().CreateAsync(new Supplier
        {
            CompanyName = "Maçonnerie Sud " + Guid.NewGuid().ToString("N")[..4], Email = "", Phone = "", Website = "", CompanyAddress = "", CompanyCity = "", TagIds = "",
        });
        var orders = Service<IPurchaseOrderAppService>();
        // A draft order for the site, booked to its phase, with one line of 100 × 1,000 at 0 %
        // VAT, which makes 100,000.
        var order = await orders.SaveDraftAsync(new CreatePurchaseOrderDto
        {
            SupplierId = supplier.Id, Carrier = site, Subject = "Élévation des murs", Allocation = new AllocationRef("phase", phase.Id),
            Lines = [new PurchaseOrderLineDto { Designation = "Parpaings", Quantity = 100, UnitPrice = 1_000m, VatRate = 0 }],
        });
        // Only once the order is sent does it count as committed against the phase.
        await orders.SendAsync(order.Id);

        // Built through the UI host, the way the property listings open the tab.
        var works = Assert.IsType<SiteWorksViewModel>(ApplicationServiceProvider.ResolveService<IConstructionUiHost>().CreateWorksViewModel(site));
        await Loaded(works);
        Assert.Equal("Gros œuvre", Assert.Single(works.Phases).Name);
        var budget = Assert.Single(works.BudgetRows);
        Assert.Equal(100_000m, budget.Dto.Committed);

        // A negative budget is refused: the error quotes the input, and the report keeps no budget
        // for the phase.
        budget.BudgetInput = "-5000";
        await works.SaveBudgetCommand.Execute(budget);
        Assert.Contains("-5000", works.SaveErrorText);
        Assert.Null(works.BudgetReport.Phases[0].Budget);

        budget.BudgetInput = "90000";
        await works.SaveBudgetCommand.Execute(budget);
        var row = Assert.Single(works.BudgetRows);
        // Gap = budget − committed = 90,000 − 100,000 = −10,000, so the row shows an overrun.
        Assert.Equal(-10_000m, row.Dto.Gap);
        Assert.True(row.IsOverrun);

        var printed = await PrintedAsync(() => works.PrintBudgetCommand.Execute().ToTask());
        Assert.Contains("Gros œuvre", printed);
    }

    // Minutes need a subject and a point, list and print; a final reception waits for a
    // signed provisional one; with open reserves its signature waits for a decision, refused back
    // to draft, approved only with a reason
    [AvaloniaFact]
    public async Task Minutes_print_and_a_final_reception_is_signed_only_after_the_provisional_one_and_a_decision()
    {
        await SignedIn.MasterAsync();
        var (site, _) = await SiteAsync("Les Palmiers");
        var acts = await Loaded(Create<SiteActsViewModel>(new SiteActsContext(site)));

        var (pv, pvOpening) = await PanelAsync<AddEditSitePvViewModel>(() => acts.AddPvCommand.Execute().ToTask());
        await Loaded(pv);
        pv.Subject = "Réunion de chantier n°3";
        // A subject alone is not enough; the minutes need at least one point with text.
        await pv.SaveCommand.Execute();
        Assert.Equal(LanguageLocalizer.Instance["PvNeedsPoints"], pv.Error);
        pv.Points[0].Text = "Coulage de la dalle reporté à lundi";
        pv.Points[0].IsDecision = true;
        await pv.SaveCommand.Execute();
        Assert.False(pv.HasError, pv.Error);
        await pvOpening.WaitAsync(TimeSpan.FromSeconds(20));
        var minutes = Assert.Single(acts.Pvs);
        var printed = await PrintedAsync(() => acts.PrintPvCommand.Execute(minutes).ToTask());
        Assert.Contains("Coulage de la dalle reporté à lundi", printed);

        // Adds a reception through the editor panel, waits for the command to end, and finds it on
        // the page by kind. Each kind is created only once in this test, so the lookup is unique.
        async Task<ReceptionDto> NewReceptionAsync(bool final, DateTime date)
        {
            var (editor, opening) = await PanelAsync<AddEditReceptionViewModel>(() => acts.AddReceptionCommand.Execute().ToTask());
            await Loaded(editor);
            editor.IsFinal = final;
            editor.Date = date;
            await editor.SaveCommand.Execute();
            Assert.False(editor.HasError, editor.Error);
            await opening.WaitAsync(TimeSpan.FromSeconds(20));
            return acts.Receptions.Single(r => r.Dto.Kind == (final ? ReceptionKind.Final : ReceptionKind.Provisional)).Dto;
        }

        var final = await NewReceptionAsync(true, DateTime.Today);
        // A final reception cannot be signed before a signed provisional one exists; the service
        // throws with the localization key.
        var early = await Assert.ThrowsAnyAsync<Exception>(() => Service<IReceptionAppService>().SignAsync(final.Id));
        Assert.Equal("ReceptionFinalNeedsProvisional", early.Message);

        // The provisional reception is dated two years back, and its decennial warranty runs ten
        // years from that date, which is eight years from today.
        var provisional = await NewReceptionAsync(false, DateTime.Today.AddYears(-2));
        var signed = await Service<IReceptionAppService>().SignAsync(provisional.Id);
        Assert.Equal(DateTime.Today.AddYears(8), signed.WarrantyDecennaleUntil);

        using (var scope = ApplicationServiceProvider.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<PlatformDbContext>();
            // An open reserve written straight into the database, with the site's id as ProjectId.
            db.Add(new Reserve { Id = Guid.NewGuid(), ProjectId = site.Id, Number = "R-1", Description = "Fissure en façade", Status = ReserveStatus.Open });
            await db.SaveChangesAsync();
        }
        // While the reserve is open, signing the final reception stops at pending approval.
        Assert.Equal(ReceptionStatus.PendingApproval, (await Service<IReceptionAppService>().SignAsync(final.Id)).Status);

        var deciding = await Loaded(Create<SiteActsViewModel>(new SiteActsContext(site)));
        ReceptionRow Final() => deciding.Receptions.Single(r => r.Dto.Id == final.Id);
        Assert.True(Final().IsPending);
        // Refusing sends the reception back to draft.
        await deciding.RefuseCommand.Execute(Final());
        Assert.True(Final().IsDraft);

        // Signed again to bring it back to pending, then the page is reloaded so the row shows
        // that state.
        await Service<IReceptionAppService>().SignAsync(final.Id);
        deciding = await Loaded(Create<SiteActsViewModel>(new SiteActsContext(site)));
        await deciding.ApproveCommand.Execute(Final());
        // Approval without a reason is refused. With a reason the reception is signed and an
        // archive file is written at its stored path.
        Assert.Equal(LanguageLocalizer.Instance["ReceptionApprovalNeedsReason"], deciding.ErrorMessage);
        Final().ReasonInput = "Réserve mineure, levée sous quinzaine";
        await deciding.ApproveCommand.Execute(Final());
        Assert.True(Final().IsSigned);
        Assert.True(File.Exists(Final().Dto.ArchivePath));
    }

    // A click cycles a day through half, full and empty; a day already spent in full on
    // another site is refused; a locked week refuses a change without a reason and takes it with one
    [AvaloniaFact]
    public async Task A_week_of_time_is_filled_then_locked_and_a_locked_day_changes_only_with_a_reason()
    {
        await SignedIn.MasterAsync();
        var (site, _) = await SiteAsync("Chantier Est");
        var employee = await Service<IEmployeeService>().SaveAsync(new SaveEmployeeDto
        {
            FirstName = "Rachid", LastName = "Haddad" + Guid.NewGuid().ToString("N")[..4], HiredAt = DateTime.Today.AddYears(-1), AnnualLeaveDays = 30
        });

        var sheet = Create<TimeSheetViewModel>();
        await Until(() => sheet.IsLoaded);
        sheet.SelectedSite = sheet.Sites.Single(s => s.Carrier == site);
        // Cells run from the week start, so Cells[1] is Tuesday and Cells[2] Wednesday, both on
        // the employee's row.
        TimeCell Tuesday() => sheet.Rows.Single(r => r.Cells[1].EmployeeId == employee.Id).Cells[1];
        await Until(() => sheet.Rows.Any(r => r.Cells[1].EmployeeId == employee.Id));

        // Each click moves a day one step along empty, half, full and back to empty.
        await sheet.CycleCommand.Execute(Tuesday());
        Assert.Equal(0.5m, Tuesday().Fraction);
        await sheet.CycleCommand.Execute(Tuesday());
        Assert.Equal(1m, Tuesday().Fraction);

        // A day spent in full on another site leaves nothing to book here.
        var (elsewhere, _) = await SiteAsync("Chantier Ouest");
        await Service<ITimeSheetService>().SetAsync(elsewhere, employee.Id, sheet.WeekStart.AddDays(2), 1m);
        // The Wednesday booking went through the service behind the page, so a refresh is needed
        // to see it.
        await sheet.RefreshCommand.Execute();
        var wednesday = sheet.Rows.Single(r => r.Cells[2].EmployeeId == employee.Id).Cells[2];
        Assert.True(wednesday.IsBlocked);
        // A click on the blocked cell is refused with the cell's tooltip text. The service also
        // refuses half a day more, since 1 + 0.5 is over one day.
        await sheet.CycleCommand.Execute(wednesday);
        Assert.Equal(wednesday.ElsewhereTip, sheet.SaveErrorText);
        var overbooked = await Assert.ThrowsAnyAsync<Exception>(() => Service<ITimeSheetService>().SetAsync(site, employee.Id, sheet.WeekStart.AddDays(2), 0.5m));
        Assert.Equal("TimeOverOneDay", overbooked.Message);

        // From here the week is locked, and the finally below unlocks it whatever fails, so no
        // lock stays behind in the shared database.
        await sheet.ToggleLockCommand.Execute();
        try
        {
            Assert.True(sheet.IsLocked);
            // In the locked week a click without a reason is refused, and the day stays full.
            await sheet.CycleCommand.Execute(Tuesday());
            Assert.Equal(LanguageLocalizer.Instance["TimeWeekLocked"], sheet.SaveErrorText);
            Assert.Equal(1m, Tuesday().Fraction);
            sheet.AdjustReason = "Absent l'après-midi";
            // With a reason the click passes and moves the full day on to empty.
            await sheet.CycleCommand.Execute(Tuesday());
            Assert.Equal(0m, Tuesday().Fraction);
        }
        finally
        {
            if (sheet.IsLocked) await sheet.ToggleLockCommand.Execute();
        }
        Assert.False(sheet.IsLocked);
    }

    // A week still loading when the user moves to the previous one does not take the sheet back
    [AvaloniaFact]
    public async Task The_time_sheet_stays_on_the_week_asked_for_last()
    {
        await SignedIn.MasterAsync();
        var (site, _) = await SiteAsync("Chantier Nord");
        // Monday of the current week: DayOfWeek counts Sunday as 0, so adding 6 modulo 7 gives the
        // days since Monday. For example, Wednesday (3) gives 2 and Sunday (0) gives 6.
        var monday = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));
        // Only this site's load of the current week is held.
        var hold = new ChantierJobTests.Hold((name, args) => name == nameof(ITimeSheetService.GetWeekAsync)
            && (CarrierRef)args[0] == site && (DateTime)args[1] == monday);
        var sheet = Create<TimeSheetViewModel>(hold.Over(Service<ITimeSheetService>()));
        await Until(() => sheet.IsLoaded);

        sheet.SelectedSite = sheet.Sites.Single(s => s.Carrier == site);
        // Waits for the held call first, so the previous-week request overtakes a load already in
        // flight.
        await Until(() => hold.Waiting == 1);
        await sheet.PreviousWeekCommand.Execute();
        await hold.ReleaseAsync();

        // The late answer for the current week must not bring the sheet back to it.
        Assert.Equal(monday.AddDays(-7), sheet.WeekStart);
    }

    // A cell cleared in a locked week keeps a zero row with its reason
    [AvaloniaFact]
    public async Task A_cell_cleared_in_a_locked_week_keeps_a_zero_row_with_its_reason()
    {
        await SignedIn.MasterAsync();
        var (site, _) = await SiteAsync("Chantier Sud");
        var employee = await Service<IEmployeeService>().SaveAsync(new SaveEmployeeDto
        {
            FirstName = "Samir", LastName = "Benali" + Guid.NewGuid().ToString("N")[..4], HiredAt = new DateTime(2020, 1, 1), AnnualLeaveDays = 30
        });
        // A fixed Monday in the past, after the hire date.
        var monday = new DateTime(2021, 3, 1);
        var sheets = Service<ITimeSheetService>();
        // A full Tuesday is booked first, and then the week is locked.
        await sheets.SetAsync(site, employee.Id, monday.AddDays(1), 1m);
        await sheets.LockWeekAsync(monday);
        try
        {
            // In the locked week the change carries a reason; the day is cleared to 0 with it.
            await sheets.SetAsync(site, employee.Id, monday.AddDays(1), 0m, reason: "Saisie en double");
        }
        finally
        {
            // Unlocks even if the change throws, so the lock doesn't outlive the test.
            await sheets.UnlockWeekAsync(monday);
        }

        // The cleared day keeps its row, with a fraction of 0 and the reason.
        var entry = Assert.Single(await sheets.EntriesAsync(site));
        Assert.Equal(0m, entry.Fraction);
        Assert.Equal("Saisie en double", entry.Reason);
    }

    // A standalone site is linked from the sites list; the link needs a target that is no
    // other site, and the site then stands under the programme, once only
    [AvaloniaFact]
    public async Task A_standalone_site_is_linked_to_a_programme_from_the_sites_list()
    {
        await SignedIn.MasterAsync();
        var (site, _) = await SiteAsync("Lotissement Nord");
        // A programme with no blocks is enough as a link target.
        var project = await Service<IProjectAppService>().CreateAsync(new CreateProjectDto { Name = "Résidence " + Guid.NewGuid().ToString("N")[..6], Blocs = [] });
        var programme = new CarrierRef("promotion", project.Id);

        var list = await Loaded(Create<ConstructionSitesViewModel>());
        var row = list.Sites.Single(s => s.Dto.Carrier == site);
        Assert.True(row.IsStandalone);
        var (link, opening) = await PanelAsync<LinkSiteViewModel>(() => list.LinkCommand.Execute(row).ToTask());
        // Confirming with no target is refused.
        await link.ConfirmCommand.Execute();
        Assert.Equal(LanguageLocalizer.Instance["LinkSiteNeedsTarget"], link.Message);
        // Another site as the target is refused, with a message of its own.
        link.Target = site;
        await link.ConfirmCommand.Execute();
        Assert.Equal(LanguageLocalizer.Instance["ConstructionSiteLinkNeedsCarrier"], link.Message);
        link.Target = programme;
        await link.ConfirmCommand.Execute();
        await opening.WaitAsync(TimeSpan.FromSeconds(20));

        // After the link the list gains the programme's row and loses the site's row.
        await Until(() => list.Sites.Any(s => s.Dto.Carrier == programme));
        Assert.DoesNotContain(list.Sites, s => s.Dto.Carrier == site);
        Assert.False(list.Sites.Single(s => s.Dto.Carrier == programme).IsStandalone);
        // The site's phase has moved under the programme.
        Assert.Equal("Gros œuvre", Assert.Single(await Construction.GetPhasesAsync(programme)).Name);
        Assert.DoesNotContain(await Construction.GetStandaloneSitesAsync(), s => s.Id == site.Id);
        // Linking the same site a second time throws with the already-linked key.
        var again = await Assert.ThrowsAnyAsync<Exception>(() => Construction.LinkSiteAsync(site.Id, programme));
        Assert.Equal("ConstructionSiteAlreadyLinked", again.Message);
    }

    // The dashboard widget shows each site's progress, and the bell lists the open tasks
    // assigned to the signed-in user
    [AvaloniaFact]
    public async Task The_dashboard_shows_site_progress_and_the_bell_lists_my_open_tasks()
    {
        await SignedIn.MasterAsync();
        var (site, phase) = await SiteAsync("Tour Méridien");
        // The site's only phase at 35 % shows on the widget as 35, a double.
        await Construction.SetPhaseProgressAsync(phase.Id, 35);
        // The signed-in account is found by its user name among all users.
        var me = (await Service<CytaVex.Users.IUserAppService>().GetAllUsers()).Single(u => u.UserName == SignedIn.UserName);
        await Construction.SaveTaskAsync(new SaveConstructionTaskDto { PhaseId = phase.Id, Title = "Réception des aciers", AssigneeUserId = me.Id });

        var widget = await Loaded(Create<ConstructionProgressWidgetViewModel>());
        Assert.Equal(35d, widget.Rows.Single(r => r.Dto.Carrier == site).ProgressValue);

        using var scope = ApplicationServiceProvider.CreateScope();
        // All bell providers are resolved from the scope, and the construction-task one is picked
        // by type.
        var bell = scope.ServiceProvider.GetServices<IShellNotificationProvider>().OfType<ConstructionTaskBadgeService>().Single();
        Assert.Contains(await bell.GetNotificationsAsync(), n => n.Detail == "Réception des aciers");
    }

    // A day of the site journal is closed from its editor, prints, and refuses a later
    // change; the stock inventory prints for one site only
    [AvaloniaFact]
    public async Task The_site_journal_day_and_the_stock_inventory_print()
    {
        await SignedIn.MasterAsync();
        var (site, _) = await SiteAsync("Dépôt Sud");
        var journals = Service<ISiteJournalService>();
        var day = await journals.ComposeAsync(site, DateTime.Today);
        day.Lines.Add(new SiteJournalLineDto { Kind = SiteJournalLineKind.Incident, Text = "Panne de la bétonnière" });
        // The editor gets the composed, unsaved day; closing from it stores the day, which the
        // journal then lists.
        var editor = Create<AddEditSiteJournalViewModel>(new SiteJournalEditorContext(day));
        await editor.CloseDayCommand.Execute();
        Assert.False(editor.HasError, editor.Error);
        var journal = await Loaded(Create<SiteJournalViewModel>(site));
        var row = Assert.Single(journal.Rows);
        var printed = await PrintedAsync(() => journal.PrintCommand.Execute(row).ToTask());
        Assert.Contains("Panne de la bétonnière", printed);
        // An editor opened on the closed day refuses to save, with the closed-day message.
        var closed = Create<AddEditSiteJournalViewModel>(new SiteJournalEditorContext(row.Dto));
        await closed.SaveCommand.Execute();
        Assert.Equal(LanguageLocalizer.Instance["SiteJournalClosed"], closed.Error);

        var stock = Service<ISiteStockService>();
        var article = await stock.SaveArticleAsync(new SaveStockArticleDto { Name = "Treillis soudé " + Guid.NewGuid().ToString("N")[..4], Unit = "u", Family = "Aciers" });
        var page = await Loaded(Create<SiteStockViewModel>());
        // Printing with no site chosen is refused.
        await page.PrintCommand.Execute();
        Assert.Equal(LanguageLocalizer.Instance["StockPrintNeedsSite"], page.SaveErrorText);
        // An entry panel for the site, taking 40 units of the article at 1,200.
        var entry = Create<StockEntryViewModel>(new StockPanelContext(new SiteOption(site, "Dépôt Sud"), [new SiteOption(site, "Dépôt Sud")]));
        await Until(() => entry.Articles.Any(a => a.Id == article.Id));
        entry.SelectedArticle = entry.Articles.Single(a => a.Id == article.Id);
        entry.QuantityText = "40";
        entry.UnitCostText = "1200";
        await entry.SaveCommand.Execute();
        page.SelectedSite = page.Sites.Single(s => s.Carrier == site);
        // Waits for the article's row, so the inventory printed for the site includes it.
        await Until(() => page.Rows.Any(r => r.Dto.ArticleId == article.Id));
        printed = await PrintedAsync(() => page.PrintCommand.Execute().ToTask());
        Assert.Contains(article.Name, printed);
    }
}
