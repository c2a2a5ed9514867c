/*
 * Covers a lot's transfer opened over its sliding panel, the overview counters after a sale, the
 * payment totals of a lot and the text of a lot's panel. Every test builds its programme through
 * `ProgrammeAsync`: one bloc with one floor, lot A1 sold to a client and lot A2 free, both 80 m²
 * at 1 000. `SlidingContentService.Instance` is shared by every test, so the transfer test first
 * clears panels others left open and takes its event handler off at the end. Statistics are
 * recomputed explicitly before each overview load.
 */
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.Tests;
using CytaVex.Enums;
using CytaVex.Modules.Promotions.ViewModels.Project.Others;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Apartments;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Overview;
using CytaVex.Projects;
using CytaVex.Projects.Blocs.Floors.Appartments;
using CytaVex.Projects.Blocs.Floors.Appartments.Dtos;
using CytaVex.Projects.Dtos;
using CytaVex.Projects.Statistics;

namespace CytaVex.Modules.Promotions.Tests;

/// <summary>A lot's transfer opened from its side panel, and the programme's overview counters after a sale.</summary>
public class UnitTransferAndOverviewTests
{
    /// <summary>
    /// Each call builds a new service instance rather than resolving a shared one.
    /// </summary>
    private static T Service<T>() => ApplicationServiceProvider.CreatePerCallService<T>();

    private static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 200 && !done(); i++) { Dispatcher.UIThread.RunJobs(); await Task.Delay(25); }
        Assert.True(done());
    }

    /// <summary>A programme (with its guarantee certificate) whose lot A1 is sold to a client and A2 is free.</summary>
    private static async Task<(GetProjectDto Project, Guid Sold, Guid Free)> ProgrammeAsync(string name)
    {
        // Signing in happens inside the helper, so every test that uses it is signed in as master.
        await SignedIn.MasterAsync();
        var type = await Service<CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.IApartmentTypeAppService>()
            .CreateAsync(new CytaVex.Projects.Blocs.Floors.Appartments.AppartmentTypes.Dtos.CreateApartmentTypeDto { Name = "F3 " + name });
        var facade = await Service<CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.IApartmentFacadeAppService>()
            .CreateAsync(new CytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos.CreateApartmentFacadeDto { Name = "Sud " + name });
        var client = await Service<CytaVex.Clients.IClientAppService>()
            .CreateAsync(new CytaVex.Clients.Dtos.CreateClientDto { FirstName = "Nadia", LastName = "Belkacem " + name, Phone = "0552000000" });
        // Both lots share size 80 and price 1 000, which later tests treat as a price of 80 × 1
        // 000 = 80 000.
        CreateApartmentDto Lot(string lot, Guid? buyer, Status status) => new()
        {
            Name = lot, Size = 80, Price = 1000, Status = status, ClientId = buyer, ApartmentTypeId = type.Id, ApartmentFacadeId = facade.Id, ApartmentModes = []
        };
        var project = await Service<IProjectAppService>().CreateAsync(new CreateProjectDto
        {
            Name = name, Address = "9 rue des Jasmins", CurrentProjectStatus = ProjectStatus.InProgress, ProjectDate = DateTime.Today,
            Blocs = [new CytaVex.Projects.Blocs.Dtos.CreateBlocDto { Name = "A", Floors = [new CytaVex.Projects.Blocs.Floors.Dtos.CreateFloorDto { Name = "1", Apartments = [Lot("A1", client.Id, Status.Sold), Lot("A2", null, Status.Available)] }] }]
        });
        await Service<CytaVex.Legal.IFgcmpiService>().SaveCertificateAsync(new CytaVex.Legal.SaveFgcmpiCertificateDto { ProjectId = project.Id, Number = "FG-" + name });
        // The lot ids are looked up by name after creation. `Single` throws if a name is missing
        // or appears twice.
        var lots = await Service<IApartmentAppService>().GetClientApartmentsByProjectIdAsync(project.Id);
        return (project, lots.Single(l => l.Name == "A1").Id, lots.Single(l => l.Name == "A2").Id);
    }

    // The transfer opens over the lot's panel, which stays open under it; closing the transfer
    // ends the command and leaves the lot's panel to its own close.
    [AvaloniaFact]
    public async Task The_transfer_opens_over_the_lots_panel_and_closing_it_leaves_the_panel_open()
    {
        var (project, sold, free) = await ProgrammeAsync("Les Jasmins");
        var panels = SlidingContentService.Instance;
        // Panels other tests left open are closed first: the host holds two levels.
        panels.CloseSlidingContent<object>();
        panels.CloseSlidingContent<object>();
        var opened = new List<object>();
        // Records the view model of every content opened while the test runs, which is how the
        // transfer's view model is found.
        void Opened(object _, CytaVex.Apps.MVVM.Models.SlidingContent content) => opened.Add(content.ContentVm!);
        panels.OpenSlidingContentEvent += Opened;
        try
        {
            var unit = (ApartmentViewModel)ApplicationServiceProvider.CreateInstance(typeof(ApartmentViewModel),
                await Service<IApartmentAppService>().GetAppartmentByIdAsync(sold), project.Id);
            // This task ends only when the unit's panel is closed, and its result is the unit.
            var unitPanel = panels.OpenSlidingContentAsync<ApartmentViewModel>(unit);
            // Started as a task because the transfer command runs until the transfer panel is
            // closed.
            var transferRun = unit.TransferCommand.Execute().ToTask();
            await Until(() => opened.OfType<LotTransferViewModel>().Any());
            var transfer = opened.OfType<LotTransferViewModel>().Single();
            // Targets load asynchronously, so the test waits until the free lot A2 is among them.
            await Until(() => transfer.Targets.Any(t => t.Id == free));
            Assert.False(unitPanel.IsCompleted);

            transfer.SelectedTarget = transfer.Targets.First(t => t.Id == free);
            await transfer.ConfirmCommand.Execute();
            // The transfer's message is passed as the assert text, so a failed transfer shows its
            // reason.
            Assert.True(transfer.IsDone, transfer.Message);
            await transfer.CloseCommand.Execute();
            await transferRun;
            // Closing the transfer ended its command, but the unit's panel is still open under it.
            Assert.False(unitPanel.IsCompleted);

            panels.CloseSlidingContent(unit);
            // Closing the unit's content completes its panel task with the same unit instance.
            Assert.Same(unit, await unitPanel);
        }
        finally
        {
            // The service is shared, so a handler left attached would keep collecting panels from
            // later tests.
            panels.OpenSlidingContentEvent -= Opened;
        }
    }

    // The overview's counters read the programme's statistics as they are stored now, not as the
    // page's context first loaded them.
    [AvaloniaFact]
    public async Task The_overview_counters_follow_a_sale_on_reload()
    {
        var (project, sold, free) = await ProgrammeAsync("Les Bougainvilliers");
        // The stored statistics are recomputed before the first load, since the overview reads
        // them as stored.
        await Service<IProjectStatisticsAppService>().UpdateProjectStatisticsAsync(project.Id);
        var overview = (OverviewTabViewModel)ApplicationServiceProvider.CreateInstance(typeof(OverviewTabViewModel));
        await overview.LoadData(project.Id);
        Assert.Equal(1, overview.ProjectStatsModel.AvailableApartmentCount);
        Assert.Equal(1, overview.ProjectStatsModel.SoldApartmentCount);

        var apartments = Service<IApartmentAppService>();
        // Mapping the read DTO into an edit DTO carries every other field over unchanged into the
        // update.
        var edit = CytaVex.Apps.MVVM.Startup.AutoMapperConfiguration.ObjectMapper.Map<EditApartmentDto>(await apartments.GetAppartmentByIdAsync(free));
        edit.Status = Status.Sold;
        // The buyer given to A2 is A1's client.
        edit.ClientId = (await apartments.GetAppartmentByIdAsync(sold)).ClientId;
        await apartments.UpdateAsync(edit);
        // Recomputed again after the sale, so the reload reads counts that include A2.
        await Service<IProjectStatisticsAppService>().UpdateProjectStatisticsAsync(project.Id);

        await overview.LoadData(project.Id);
        // From one available and one sold, the sale moves to none available and two sold.
        Assert.Equal(0, overview.ProjectStatsModel.AvailableApartmentCount);
        Assert.Equal(2, overview.ProjectStatsModel.SoldApartmentCount);
    }

    // The lot read again after two payments counts their cash entries: 80 000 less 40 004 is left.
    [AvaloniaFact]
    public async Task A_lot_read_again_after_payments_counts_what_was_paid()
    {
        var (project, sold, _) = await ProgrammeAsync("Les Palmiers");
        var apartments = Service<IApartmentAppService>();
        var client = (await apartments.GetAppartmentByIdAsync(sold)).ClientId;
        // Each amount is entered as a paid schedule entry for the sold lot. Together they make 20
        // 000 + 20 004 = 40 004.
        foreach (var amount in new[] { 20_000m, 20_004m })
            await Service<CytaVex.Projects.ScheduleAppartments.IScheduleApartmentAppService>().CreateOrUpdateScheduleAppartmentAsync(new CytaVex.Projects.ScheduleAppartments.Dtos.ScheduleApartmentDto
            {
                IsCreate = true, IsLatestSchedule = true, AppartmentId = sold, ClientId = client, Amount = amount, Percentage = 25, PaymentStatus = PaymentStatus.Paid, PaymentDate = DateTime.Today
            }, project.Id);

        var lot = await apartments.GetAppartmentByIdAsync(sold);
        Assert.Equal(40_004m, lot.TotalPaymentAmount);
        Assert.Equal(39_996m, lot.RestOfPayments);
    }

    // The lot's panel writes its status in words and its price (80 m² at 1 000) as an amount.
    [AvaloniaFact]
    public async Task The_lots_panel_reads_its_status_and_price()
    {
        var (project, sold, _) = await ProgrammeAsync("Les Oliviers");
        var unit = (ApartmentViewModel)ApplicationServiceProvider.CreateInstance(typeof(ApartmentViewModel),
            await Service<IApartmentAppService>().GetAppartmentByIdAsync(sold), project.Id);
        var window = new Avalonia.Controls.Window { Content = new CytaVex.Modules.Promotions.Views.Project.Tabs.Apartments.ApartmentPage { DataContext = unit } };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        // The texts are gathered before the window closes, while its visual tree still exists.
        var texts = Avalonia.VisualTree.VisualExtensions.GetVisualDescendants(window).OfType<Avalonia.Controls.TextBlock>().Select(t => t.Text).ToList();
        window.Close();
        // The expected status text comes from the localizer's "Sold" entry, so the check holds in
        // whatever language is active.
        Assert.Contains(CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance["Sold"], texts);
        // 80 × 1 000 = 80 000, formatted with two decimals in the localizer's culture so that its
        // separators match what the panel shows.
        Assert.Contains((80_000m).ToString("N2", CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer.Instance.Culture), texts);
    }
}
