using System.Reactive.Linq;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Accounting;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Carriers;
using CytaVex.Modules.Purchases.ViewModels;
using CytaVex.Projects;
using CytaVex.Projects.Dtos;
using CytaVex.Purchases;
using CytaVex.Suppliers;
using CytaVex.Validations;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;

namespace CytaVex.Modules.Purchases.Tests;

/// <summary>Purchases jobs past the order itself.</summary>
public class PurchasesFollowUpTests
{
    private static T Service<T>() => ApplicationServiceProvider.CreatePerCallService<T>();

    private static async Task<PurchaseOrderDto> OrderAsync(decimal unitPrice, bool send)
    {
        var supplier = await Service<ISupplierAppService>().CreateAsync(new Supplier
        {
            CompanyName = "Entreprise " + Guid.NewGuid().ToString("N")[..6],
            Email = "", Phone = "", Website = "", CompanyAddress = "", CompanyCity = "", TagIds = "",
        });
        var project = await Service<IProjectAppService>().CreateAsync(new CreateProjectDto { Name = "Résidence " + Guid.NewGuid().ToString("N")[..6], Blocs = [] });
        var orders = Service<IPurchaseOrderAppService>();
        var order = await orders.SaveDraftAsync(new CreatePurchaseOrderDto
        {
            SupplierId = supplier.Id, Carrier = new CarrierRef("promotion", project.Id), Subject = "Gros œuvre",
            Lines = [new PurchaseOrderLineDto { Designation = "Béton", Quantity = 10, UnitPrice = unitPrice, VatRate = 19 }],
        });
        return send ? await orders.SendAsync(order.Id) : order;
    }

    // Situations bill the order by cumulative percent, refuse a lower one, validate,
    // register the acceptance; the retention held then lists on its page
    [AvaloniaFact]
    public async Task Work_situations_bill_the_order_and_the_retention_lists_as_held()
    {
        await Session.MasterAsync();
        await Service<IAccountAppService>().SeedDefaultChartAsync();
        var order = await OrderAsync(1000m, send: true);
        Assert.Equal(PurchaseOrderStatus.Sent, order.Status);

        var situations = ApplicationServiceProvider.CreateInstance<SituationsViewModel>(order);
        await Session.LoadedAsync(situations);
        situations.SitPercent = 40m;
        await situations.SaveSituationCommand.Execute();
        Assert.False(situations.HasSituationsError, situations.SituationsError);
        var draft = Assert.Single(situations.Situations);
        Assert.Equal(4000m, draft.Dto.Amount);

        await situations.ValidateSituationCommand.Execute(draft);
        Assert.False(situations.HasSituationsError, situations.SituationsError);
        Assert.Equal(WorkSituationStatus.Validated, Assert.Single(situations.Situations).Dto.Status);
        Assert.Equal(1, situations.BillableCount);

        situations.SitPercent = 30m;
        await situations.SaveSituationCommand.Execute();
        // The refusal reads in words, not as its key.
        Assert.Equal(LanguageLocalizer.Instance["SitPercentBelowPrevious"], situations.SituationsError);

        // The supplier invoice generated from the billable situation opens in a panel of its own.
        var (invoice, generating) = await Session.PanelAsync(async () => await situations.GenerateInvoiceCommand.Execute());
        // Its reconciliation panel does not count the draft's own credit of the situation: no gap.
        var editor = Assert.IsType<CytaVex.Modules.Accounting.ViewModels.AddEditInvoiceViewModel>(invoice);
        for (var i = 0; i < 200 && !editor.HasPanel; i++) { Dispatcher.UIThread.RunJobs(); await Task.Delay(25); }
        Assert.Equal($"{LanguageLocalizer.Instance["ApprovalGap"]} {Money.Exact(0m)} ({Percent.Format(0m, 1)})", editor.PanelGapText);
        SlidingContentService.Instance.CloseSlidingContent(invoice);
        await generating;
        Assert.False(situations.HasSituationsError, situations.SituationsError);
        Assert.Equal(0, situations.BillableCount);
        // It bills the situation with its VAT (4 000 HT + 760), and nothing is left to bill.
        var bill = Assert.Single(await Service<IInvoiceAppService>().GetAllAsync(direction: InvoiceDirection.Purchase), i => i.PurchaseOrderId == order.Id);
        Assert.Equal(4760m, bill.TotalInclTax);

        situations.AcceptanceDate = new DateTime(2026, 6, 15);
        await situations.RegisterAcceptanceCommand.Execute();
        Assert.False(situations.HasSituationsError, situations.SituationsError);

        var held = ApplicationServiceProvider.CreateInstance<RetentionsHeldViewModel>();
        await Session.LoadedAsync(held);
        Assert.False(held.HasError, held.ErrorMessage);
        var row = Assert.Single(held.Rows, r => r.Dto.PurchaseOrderId == order.Id);
        Assert.Equal(4000m * 1.19m * 0.05m, row.Held);
    }

    // An unattached purchase invoice lists for reconciliation; its justification needs a
    // reason, and once justified it leaves the list
    [AvaloniaFact]
    public async Task An_unattached_invoice_is_justified_off_market_and_leaves_the_list()
    {
        await Session.MasterAsync();
        await Service<IAccountAppService>().SeedDefaultChartAsync();
        var invoice = await Service<IInvoiceAppService>().SaveDraftAsync(new SaveInvoiceDto
        {
            Direction = InvoiceDirection.Purchase, SupplierReference = "F-" + Guid.NewGuid().ToString("N")[..6],
            Lines = [new InvoiceLineDto { Description = "Dépannage groupe", Quantity = 1, UnitPrice = 25000m, VatRate = 19 }],
        });

        var page = ApplicationServiceProvider.CreateInstance<ReconciliationViewModel>();
        await Session.LoadedAsync(page);
        var row = Assert.Single(page.Invoices, r => r.Dto.InvoiceId == invoice.Id);

        var justify = ApplicationServiceProvider.CreateInstance<JustifyOffMarketViewModel>(row.Dto);
        await justify.ConfirmCommand.Execute();
        Assert.True(justify.HasError);
        justify.Reason = "Panne urgente, aucun marché en cours";
        await justify.ConfirmCommand.Execute();
        Assert.False(justify.HasError, justify.Error);

        await page.RefreshCommand.Execute();
        Assert.DoesNotContain(page.Invoices, r => r.Dto.InvoiceId == invoice.Id);
    }

    // Above the approval threshold, sending waits for a decision; the decision published by
    // the approvals workflow sends the order
    [AvaloniaFact]
    public async Task An_approved_send_decision_sends_the_order()
    {
        await Session.MasterAsync();
        await Service<IValidationService>().SaveRuleAsync(ValidationActType.PurchaseOrderSend, 50_000_000m, false, 1, true);
        var order = await OrderAsync(6_000_000m, send: true);
        Assert.Equal(PurchaseOrderStatus.AwaitingApproval, order.Status);

        var request = Assert.Single(await Service<IValidationService>().GetMineAsync(), r => r.EntityId == order.Id);
        request.Status = ValidationStatus.Approved;
        ApplicationServiceProvider.ResolveService<IValidationDecisionPublisher>().Publish(new ValidationDecidedEvent { Request = request });

        // Each look takes a fresh service: the decision is applied off the bus, on a context of its own.
        for (var i = 0; i < 100 && (await Service<IPurchaseOrderAppService>().GetAsync(order.Id)).Status == PurchaseOrderStatus.AwaitingApproval; i++)
            await Task.Delay(50);
        Assert.Equal(PurchaseOrderStatus.Sent, (await Service<IPurchaseOrderAppService>().GetAsync(order.Id)).Status);
    }

    // The editor reads a supplier document only through the assistant; with the assistant
    // closed the reading is refused and the editor keeps its own fields
    [AvaloniaFact]
    public async Task A_supplier_document_is_refused_while_the_assistant_is_closed()
    {
        await Session.MasterAsync();
        var editor = ApplicationServiceProvider.CreateInstance<AddEditPurchaseOrderViewModel>(
            new PurchaseOrderEditorContext(StartFromDocument: true, Document: new SupplierDocumentHandover("bc.png", [1, 2, 3], "image/png")));
        await Session.LoadedAsync(editor);
        Assert.False(editor.Intake.IsAvailable);
        Assert.False(editor.Intake.HasDocument);

        await editor.Intake.ReadAsync("bc.png", [1, 2, 3], "image/png");
        Assert.False(editor.Intake.HasDocument);
        Assert.Equal(LanguageLocalizer.Instance["AiDocUnavailable"], editor.Intake.Status);
        Assert.False(editor.SupplierFromDocument);
    }
}
