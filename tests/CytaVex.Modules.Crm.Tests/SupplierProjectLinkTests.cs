/*
 * Checks the programme's suppliers tab and the link service beneath it. InPanelAsync subscribes to
 * SlidingContentService's open event before running the tab command. It then waits for the panel's
 * view model, loads it and hands it to the test's fill callback, and awaits the command only after
 * that. The first test runs add, edit and a refused duplicate on one link. The second calls the
 * link service directly to show that a second create for the same pair overwrites the first.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CytaVex.Apps.Module.Suppliers.ViewModels;
using CytaVex.Apps.Module.Suppliers.Views;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Carriers;
using CytaVex.Enums;
using CytaVex.Modules.Promotions.ViewModels.Project.Tabs.Suppliers;
using CytaVex.Projects;
using CytaVex.Projects.Dtos;
using CytaVex.Purchases;
using CytaVex.Suppliers;
using CytaVex.Suppliers.SupplierProjects;
using CytaVex.Suppliers.SupplierProjects.Dtos;
using ReactiveUI;
using static CytaVex.Apps.Tests.CrmJobTests;

namespace CytaVex.Apps.Tests;

/// <summary>The programme's suppliers tab links a supplier through the supplier-link panel.</summary>
public class SupplierProjectLinkTests
{
    private static T Service<T>() where T : notnull => ApplicationServiceProvider.CreatePerCallService<T>();

    private static string Unique(string name) => name + " " + Guid.NewGuid().ToString("N")[..5];

    /// <summary>
    /// Polls up to 100 times, 50 ms apart, then asserts once more so a timeout fails the test.
    /// </summary>
    private static async Task Until(Func<bool> condition)
    {
        for (var wait = 0; wait < 100 && !condition(); wait++)
            await Task.Delay(50);
        Assert.True(condition());
    }

    /// <summary>Runs a tab command that opens the panel, hands the panel to <paramref name="fill"/>, and waits for the command.</summary>
    private static async Task InPanelAsync(Func<Task> open, Func<AddEditSupplierProjectViewModel, Task> fill)
    {
        object shown = null;
        // Records the content view model of each opened panel. It is attached before open() runs
        // so the panel's opening cannot be missed.
        EventHandler<SlidingContent> seen = (_, content) => shown = content.ContentVm;
        SlidingContentService.Instance.OpenSlidingContentEvent += seen;
        try
        {
            // The command is kept here rather than awaited; it is awaited after fill has finished
            // with the panel.
            var opening = open();
            await Until(() => shown is AddEditSupplierProjectViewModel);
            var panel = await LoadedAsync((AddEditSupplierProjectViewModel)shown);
            await fill(panel);
            await opening;
        }
        finally
        {
            // Detached in finally so that only one handler records at a time, even when fill
            // throws.
            SlidingContentService.Instance.OpenSlidingContentEvent -= seen;
        }
    }

    [AvaloniaFact]
    public async Task The_suppliers_tab_adds_a_supplier_edits_the_link_and_lists_it_and_refuses_a_missing_or_linked_supplier()
    {
        await SignedIn.MasterAsync();
        var project = await Service<IProjectAppService>().CreateAsync(new CreateProjectDto
        {
            Name = Unique("Les Oliviers"), Address = "8 rue des Cèdres", Blocs = [], CurrentProjectStatus = ProjectStatus.InProgress, ProjectDate = DateTime.Today
        });
        var created = await Service<ISupplierAppService>().CreateAsync(new Supplier { CompanyName = Unique("Béton Sigma"), Phone = "0550998877" });
        // A draft order for this supplier on this project. The panel lists it once the supplier is
        // picked, and the chain row shows it as the link's one attachment.
        await Service<IPurchaseOrderAppService>().SaveDraftAsync(new CreatePurchaseOrderDto
        {
            SupplierId = created.Id, Carrier = new CarrierRef("promotion", project.Id), Subject = "Béton",
            Lines = [new PurchaseOrderLineDto { Designation = "Béton B25", Quantity = 10, UnitPrice = 9000m, VatRate = 19 }],
        });

        var tab = ApplicationServiceProvider.CreateInstance<ProjectSupplierTabViewModel>(project.Id);
        await Until(() => tab.IsLoaded);

        // Add: nothing picked is refused; the supplier picked is linked with its amount and method.
        await InPanelAsync(() => tab.AddSupplierCommand.Execute().ToTask(), async panel =>
        {
            var window = new Window { Width = 600, Height = 900, Content = new AddEditSupplierProjectView { DataContext = panel } };
            window.Show();
            // Saving with no supplier picked sets the SupplierRequired message, and the next check
            // confirms it is visible in the view.
            await panel.SaveCommand.Execute();
            Assert.Equal(LanguageLocalizer.Instance["SupplierRequired"], panel.ErrorMessage);
            Assert.Contains(window.GetVisualDescendants().OfType<TextBlock>(), text => text.Text == panel.ErrorMessage && text.IsVisible);
            // The payment method is picked in its popup.
            panel.IsPaymentTypeToggleOpen = true;
            // Running the dispatcher jobs lets the opened popup build its content. The Transfer
            // button can then be found inside it and its command run directly.
            Dispatcher.UIThread.RunJobs();
            var transfer = window.GetLogicalDescendants().OfType<Popup>().SelectMany(popup => popup.Child.GetVisualDescendants())
                .OfType<Button>().First(button => button.CommandParameter is PaymentType.Transfer);
            transfer.Command.Execute(transfer.CommandParameter);
            // Picking a payment method closes the popup.
            Assert.False(panel.IsPaymentTypeToggleOpen);
            window.Close();

            panel.SelectedSupplier = panel.Suppliers.Single(s => s.Id == created.Id);
            // Picking the supplier loads its orders for this project; the wait covers the one
            // draft order seeded above.
            await Until(() => panel.Orders.Count == 1);
            panel.Amount = 250000m;
            panel.Description = "Gros oeuvre";
            await panel.SaveCommand.Execute();
        });
        var link = Assert.Single(tab.SupplierProjects);
        // The new link carries the typed amount and the Transfer method picked earlier, with
        // status Pending because none was chosen.
        Assert.Equal((created.Id, 250000m, PaymentType.Transfer, PaymentStatus.Pending), (link.SupplierId, link.PendingAmount.Value, link.PaymentType, link.Status));
        Assert.Contains(tab.ChainRows, row => row.SupplierId == created.Id && row.Attachments.Count == 1);

        // Edit: the panel shows the link, and its changes are saved on the same link.
        await InPanelAsync(() => ((ReactiveCommand<GetSupplierProjectDto, Unit>)tab.EditSupplierCommand).Execute(link).ToTask(), async panel =>
        {
            Assert.True(panel.IsEdit);
            Assert.Equal((created.Id, 250000m), (panel.SelectedSupplier.Id, panel.Amount.Value));
            Assert.Single(panel.Orders);
            panel.Description = "Gros oeuvre, lot 2";
            await panel.SelectStatusCommand.Execute(PaymentStatus.Paid);
            await panel.SaveCommand.Execute();
        });
        var edited = Assert.Single(tab.SupplierProjects);
        // The same Id shows the edit updated the existing link rather than adding a second one.
        Assert.Equal((link.Id, "Gros oeuvre, lot 2", PaymentStatus.Paid), (edited.Id, edited.Description, edited.Status));

        // A supplier already on the programme is not linked twice; the panel stays open until closed.
        await InPanelAsync(() => tab.AddSupplierCommand.Execute().ToTask(), async panel =>
        {
            // Picking the supplier already linked makes save refuse with SupplierIsAlreadyLinked.
            // Since the panel stays open, CloseCommand ends it so the tab command can finish.
            panel.SelectedSupplier = panel.Suppliers.Single(s => s.Id == created.Id);
            await panel.SaveCommand.Execute();
            Assert.Equal(LanguageLocalizer.Instance["SupplierIsAlreadyLinked"], panel.ErrorMessage);
            await panel.CloseCommand.Execute();
        });
        Assert.Single(tab.SupplierProjects);
    }

    [AvaloniaFact]
    public async Task A_second_commitment_for_the_same_supplier_and_programme_updates_the_first_with_its_values()
    {
        await SignedIn.MasterAsync();
        var project = await Service<IProjectAppService>().CreateAsync(new CreateProjectDto
        {
            Name = Unique("Les Tilleuls"), Address = "2 rue des Ormes", Blocs = [], CurrentProjectStatus = ProjectStatus.InProgress, ProjectDate = DateTime.Today
        });
        var supplier = await Service<ISupplierAppService>().CreateAsync(new Supplier { CompanyName = Unique("Acier Delta"), Phone = "0550445566" });
        var links = Service<ISupplierProjectAppService>();
        // The first create sets only an amount of 1 000. The second, for the same supplier and
        // project, sets 2 500 with status Scheduled, method Transfer and reference "BC-2".
        await links.CreateAsync(new CreateSupplierProjectDto { SupplierId = supplier.Id, ProjectId = project.Id, Date = DateTime.Today, PendingAmount = 1000m });
        await links.CreateAsync(new CreateSupplierProjectDto
        {
            SupplierId = supplier.Id, ProjectId = project.Id, Date = DateTime.Today, PendingAmount = 2500m,
            Status = PaymentStatus.Scheduled, PaymentType = PaymentType.Transfer, Reference = "BC-2",
        });
        // The project still has a single link, and it carries every value from the second call.
        var link = Assert.Single(await links.GetSupplierProjectByProjectId(project.Id));
        Assert.Equal((2500m, PaymentStatus.Scheduled, PaymentType.Transfer, "BC-2"), (link.PendingAmount.Value, link.Status, link.PaymentType, link.Reference));
    }
}
