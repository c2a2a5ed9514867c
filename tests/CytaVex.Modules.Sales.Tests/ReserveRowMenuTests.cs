using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.Tests;
using CytaVex.Carriers;
using CytaVex.Modules.Sav.ViewModels;
using CytaVex.Modules.Sav.Views;
using CytaVex.Projects;
using CytaVex.Projects.Dtos;
using CytaVex.Purchases;
using CytaVex.Sav;
using CytaVex.Suppliers;

namespace CytaVex.Modules.Sales.Tests;

/// <summary>The reserves page's row ⋮ offers the photo and the order only where they exist.</summary>
public class ReserveRowMenuTests
{
    [AvaloniaFact]
    public async Task A_reserve_without_photo_or_order_hides_their_items()
    {
        await SignedIn.MasterAsync();
        // The reserve gets a fresh PropertyId and no photo or order, so the row's menu should
        // offer only the detail item.
        var saved = await ApplicationServiceProvider.CreatePerCallService<IReserveAppService>().SaveAsync(new SaveReserveDto
        {
            PropertyId = Guid.NewGuid(), PropertyLabel = "A1", Location = "Cuisine", Description = "Robinet qui fuit", Severity = ReserveSeverity.Minor
        });
        var page = ApplicationServiceProvider.CreateInstance<ReservesViewModel>();
        // The headless window is given a size so the page has room to lay out its rows.
        var window = new Window { Content = new ReservesPage { DataContext = page, ViewModel = page }, Width = 1400, Height = 900 };
        window.Show();
        // Searching by the new reserve's number lets the row be found however many reserves other
        // tests have left in the database.
        page.Search = saved.Number;
        // The predicate picks the RowActions whose DataContext is the row of the saved reserve.
        var shown = await MenuAsync(window, r => r.DataContext is ReserveRow row && row.Dto.Id == saved.Id);
        Assert.Contains(LanguageLocalizer.Instance["ReserveDetailAction"], shown);
        // The items are compared by their localized text, so each key's text in the current
        // language must be missing from the visible items.
        foreach (var key in new[] { "ReservePhotoOpen", "ReserveReassignAction", "ReserveOrderAction" })
            Assert.DoesNotContain(LanguageLocalizer.Instance[key], shown);
        window.Close();
    }

    /// <summary>The texts a row's ⋮ menu shows, once the row is on screen.</summary>
    private static async Task<List<string>> MenuAsync(Window window, Func<RowActions, bool> ofRow)
    {
        // Stays null until the row's control is in the visual tree.
        RowActions menu = null;
        // Up to 200 turns of 25 ms, about five seconds; each turn runs the queued UI jobs so
        // bindings and layout can move forward.
        for (var i = 0; i < 200 && menu is null; i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
            menu = window.GetVisualDescendants().OfType<RowActions>().FirstOrDefault(ofRow);
        }
        // Only visible ToolbarAction children count, so items a binding hides are left out; if
        // polling ran out, menu is still null and this line throws, failing the test.
        return ((Panel)menu!.Actions).Children.OfType<ToolbarAction>().Where(a => a.IsVisible).Select(a => a.Text).ToList();
    }

    [AvaloniaFact]
    public async Task A_resolved_reserves_photo_opens_from_its_stored_bytes()
    {
        await SignedIn.MasterAsync();
        // The OS opener is a script that notes the path it is given.
        var folder = Directory.CreateTempSubdirectory("cytavex-opener-").FullName;
        var log = Path.Combine(folder, "opened");
        System.IO.File.WriteAllText(Path.Combine(folder, "xdg-open"), $"#!/bin/sh\necho \"$1\" >> '{log}'\n");
        System.IO.File.SetUnixFileMode(Path.Combine(folder, "xdg-open"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        // The changed PATH stays in force for the rest of the test process.
        Environment.SetEnvironmentVariable("PATH", folder + ":" + Environment.GetEnvironmentVariable("PATH"));

        var reserves = ApplicationServiceProvider.CreatePerCallService<IReserveAppService>();
        var saved = await reserves.SaveAsync(new SaveReserveDto
        {
            PropertyId = Guid.NewGuid(), PropertyLabel = "B2", Location = "Salle de bain", Description = "Carrelage fissuré", Severity = ReserveSeverity.Major
        });
        // The assertion at the end compares the opened file with exactly these bytes.
        byte[] content = [0x89, 0x50, 0x4E, 0x47, 1, 2, 3];
        var photo = await ApplicationServiceProvider.CreatePerCallService<CytaVex.Files.IFilesService>().UploadFile("carrelage.png", content);
        // The uploaded file's id is passed when resolving, which attaches it to the reserve as its
        // photo.
        await reserves.ResolveAsync(saved.Id, DateTime.Today, "Carreau remplacé", photo.Id);
        var page = ApplicationServiceProvider.CreateInstance<ReservesViewModel>();
        page.Search = saved.Number;
        // The refresh loads the rows; without it page.Reserves would not hold the saved reserve
        // and Single would throw.
        await page.RefreshCommand.Execute();

        await page.OpenPhotoCommand.Execute(page.Reserves.Single(r => r.Dto.Id == saved.Id));
        // The opener runs as a separate process, so the log appears later; this polls for up to
        // about five seconds.
        for (var i = 0; i < 200 && !System.IO.File.Exists(log); i++)
            await Task.Delay(25);
        // The log must hold exactly one line, the path handed to the opener, and the file at that
        // path must match the uploaded bytes.
        Assert.Equal(content, System.IO.File.ReadAllBytes(System.IO.File.ReadAllLines(log).Single()));
    }

    // The row's Affecter panel offers the supplier's sent order, and the reserve keeps it
    [AvaloniaFact]
    public async Task The_assign_panel_offers_the_suppliers_sent_order_and_saves_it_on_the_reserve()
    {
        await SignedIn.MasterAsync();
        // A six-character suffix from a new Guid keeps the supplier's name apart from those of
        // earlier runs.
        var supplier = await ApplicationServiceProvider.CreatePerCallService<ISupplierAppService>().CreateAsync(new Supplier { CompanyName = "Plomberie " + Guid.NewGuid().ToString("N")[..6] });
        var project = await ApplicationServiceProvider.CreatePerCallService<IProjectAppService>().CreateAsync(new CreateProjectDto { Name = "Résidence " + Guid.NewGuid().ToString("N")[..6], Blocs = [] });
        var orders = ApplicationServiceProvider.CreatePerCallService<IPurchaseOrderAppService>();
        // The order is saved as a draft and then sent by that draft's id; the CarrierRef ties it
        // to the new project.
        var order = await orders.SendAsync((await orders.SaveDraftAsync(new CreatePurchaseOrderDto
        {
            SupplierId = supplier.Id, Carrier = new CarrierRef("promotion", project.Id), Subject = "Reprise plomberie",
            Lines = [new PurchaseOrderLineDto { Designation = "Robinetterie", Quantity = 1, UnitPrice = 800m, VatRate = 19 }],
        })).Id);
        var saved = await ApplicationServiceProvider.CreatePerCallService<IReserveAppService>().SaveAsync(new SaveReserveDto
        {
            PropertyId = Guid.NewGuid(), PropertyLabel = "C3", Location = "Cuisine", Description = "Évier qui fuit", Severity = ReserveSeverity.Minor
        });
        // assigning is the assign command's task; it is awaited only after the panel saves.
        var (panel, assigning) = await AssignPanelAsync(saved);
        panel.SelectedSupplier = panel.Suppliers.Single(s => s.Id == supplier.Id);
        // The supplier's orders load after the supplier is chosen, so this polls HasOrders for up
        // to about five seconds.
        for (var i = 0; i < 200 && !panel.HasOrders; i++)
            await Task.Delay(25);
        // Assert.Single both checks that the sent order is listed once and returns it.
        panel.SelectedOrder = Assert.Single(panel.Orders, o => o.Id == order.Id);
        await panel.SaveCommand.Execute();
        // Waiting for the assign command makes sure the save has finished before the reserve is
        // read back.
        await assigning;

        // A newly resolved service reads the stored reserve, whose CostPurchaseOrderId must be the
        // sent order.
        Assert.Equal(order.Id, (await ApplicationServiceProvider.CreatePerCallService<IReserveAppService>().GetByIdAsync(saved.Id)).CostPurchaseOrderId);
    }

    [AvaloniaFact]
    public async Task Ticking_team_mode_in_the_assign_panel_hides_the_supplier_choice()
    {
        await SignedIn.MasterAsync();
        var saved = await ApplicationServiceProvider.CreatePerCallService<IReserveAppService>().SaveAsync(new SaveReserveDto
        {
            PropertyId = Guid.NewGuid(), PropertyLabel = "D4", Location = "Entrée", Description = "Porte qui frotte", Severity = ReserveSeverity.Minor
        });
        var (panel, _) = await AssignPanelAsync(saved);
        // The panel's own view is hosted in a window so the visibility of its controls can be
        // checked.
        var window = new Window { Content = new AssignReserveView { DataContext = panel }, Height = 900 };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        // The supplier box is told apart from any other ComboBox by being bound to the panel's
        // Suppliers collection itself.
        var suppliers = window.GetVisualDescendants().OfType<ComboBox>().First(box => ReferenceEquals(box.ItemsSource, panel.Suppliers));
        Assert.True(suppliers.IsEffectivelyVisible);

        // Single needs the view to hold exactly one CheckBox, the team-mode one; ticking it goes
        // through the binding to IsTeamMode.
        window.GetVisualDescendants().OfType<CheckBox>().Single().IsChecked = true;
        Dispatcher.UIThread.RunJobs();

        Assert.True(panel.IsTeamMode);
        Assert.False(suppliers.IsEffectivelyVisible);
        // Cancelling closes the panel, which also lets the pending assign task end.
        await panel.CancelCommand.Execute();
        window.Close();
    }

    /// <summary>Opens the assign panel of a saved reserve from the reserves page; the task ends when the panel closes.</summary>
    private static async Task<(AssignReserveViewModel Panel, Task Assigning)> AssignPanelAsync(ReserveDto saved)
    {
        var page = ApplicationServiceProvider.CreateInstance<ReservesViewModel>();
        page.Search = saved.Number;
        await page.RefreshCommand.Execute();

        AssignReserveViewModel panel = null;
        // Each opened sliding content sets panel to its ContentVm, or to null when that is not an
        // AssignReserveViewModel.
        EventHandler<SlidingContent> seen = (_, content) => panel = content.ContentVm as AssignReserveViewModel;
        SlidingContentService.Instance.OpenSlidingContentEvent += seen;
        // ToTask starts the command; it completes only when the panel closes, so it is handed back
        // unawaited.
        var assigning = page.AssignCommand.Execute(page.Reserves.Single(r => r.Dto.Id == saved.Id)).ToTask();
        // Polls up to 200 × 25 ms until the panel has been caught and has finished loading.
        for (var i = 0; i < 200 && panel?.IsLoaded != true; i++)
            await Task.Delay(25);
        // The handler is removed because SlidingContentService.Instance is shared, and later
        // content would otherwise overwrite panel.
        SlidingContentService.Instance.OpenSlidingContentEvent -= seen;
        // panel is null if it never opened in time; the caller then fails on its first use.
        return (panel!, assigning);
    }
}
