/*
 * Checks the cash-register receipt of an issued sale invoice through the ICashierUiHost the
 * program registers. The host shows an AddCashierViewModel as sliding content, prefilled from the
 * invoice. Its Task<bool> ends true when the form is saved and false when it is cancelled. The
 * tests then read the invoice's settlements and status back from the services.
 */
using System.Reactive.Linq;
using Avalonia.Headless.XUnit;
using CytaVex.Accounting;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Cashiers;
using CytaVex.Cashiers.Dtos;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Modules.Cashier.ViewModels;
using CytaVex.Projects;
using CytaVex.Projects.Dtos;
using static CytaVex.Modules.Clients.Tests.ClientJobTests;

namespace CytaVex.Modules.Clients.Tests;

/// <summary>The receipt (encaissement) of a sale invoice at the cash register, as Accounting's invoice sheet opens it.</summary>
public class InvoiceReceiptJobTests
{
    private static T Service<T>() => ApplicationServiceProvider.CreatePerCallService<T>();

    /// <summary>An issued sale of 1 190,00 (1 000,00 + 19 % VAT) to a new client.</summary>
    private static async Task<InvoiceDto> IssuedSaleAsync()
    {
        var tag = Guid.NewGuid().ToString("N")[..6];
        var client = await Service<IClientAppService>().CreateAsync(new CreateClientDto { FirstName = "Nadia", LastName = "Receipt " + tag, Phone = "0551" + tag[..4] });
        var invoices = Service<IInvoiceAppService>();
        // One line of 1 000 at 19 % VAT.
        var draft = await invoices.SaveDraftAsync(new SaveInvoiceDto
        {
            Direction = InvoiceDirection.Sale, ClientId = client.Id, Date = DateTime.Today,
            Lines = [new InvoiceLineDto { Description = "Frais de dossier", Quantity = 1, UnitPrice = 1000m, VatRate = 19 }]
        });
        // The draft is issued, so the returned dto is the issued invoice.
        return await invoices.IssueAsync(draft.Id);
    }

    /// <summary>Opens the receipt through the host the program registers, and hands over the form it shows once prefilled.</summary>
    private static async Task<(AddCashierViewModel Form, Task<bool> Opening)> OpenReceiptAsync(Guid invoiceId)
    {
        AddCashierViewModel form = null;
        // Catches the form from the sliding-content event, since the host does not return it.
        EventHandler<SlidingContent> seen = (_, content) => form = content.ContentVm as AddCashierViewModel;
        SlidingContentService.Instance.OpenSlidingContentEvent += seen;
        try
        {
            // Not awaited here, because this task completes only when the form is saved or
            // cancelled.
            var opening = ApplicationServiceProvider.ResolveService<ICashierUiHost>().OpenInvoiceReceiptAsync(invoiceId);
            // The form counts as prefilled once both the client and the project list are set.
            await Until(() => form?.SelectedClient is not null && form.ProjectList is not null);
            return (form, opening);
        }
        finally
        {
            // The handler is removed even when the wait fails, so it cannot catch a later test's
            // panel.
            SlidingContentService.Instance.OpenSlidingContentEvent -= seen;
        }
    }

    // Accounting's "collect": the form comes prefilled from the invoice; the saved receipt settles it
    [AvaloniaFact]
    public async Task An_issued_sale_collected_at_the_register_records_the_receipt_and_is_settled()
    {
        await MasterAsync();
        var project = await Service<IProjectAppService>().CreateAsync(new CreateProjectDto { Name = "Résidence " + Guid.NewGuid().ToString("N")[..6], Blocs = [] });
        var invoice = await IssuedSaleAsync();

        var (form, opening) = await OpenReceiptAsync(invoice.Id);
        Assert.Equal(invoice.ClientId, form.SelectedClient.Id);
        Assert.Equal(CashierEntityType.Client, form.SelectedEntityType);
        Assert.Equal(TransactionType.In, form.SelectedTransactionType);
        // The amount is 1 000 plus 19 % VAT, which gives 1 190.
        Assert.Equal(1190m, form.CashierLocal.Amount);
        Assert.Equal(invoice.Number, form.CashierLocal.Comment);

        // The cashier type and project are not prefilled, so they are chosen before saving.
        form.SelectedCashierType = CashierType.Cash;
        form.SelectedProject = form.ProjectList!.Single(p => p.Id == project.Id);
        await form.SaveButtonCommand.Execute();
        // Saving closes the form and makes the opening task answer true.
        Assert.True(await opening);

        // A single settlement of the full 1 190 must leave the invoice Paid with nothing
        // outstanding.
        var settlement = Assert.Single(await Service<ICashierAppService>().GetInvoiceSettlementsAsync(invoice.Id));
        Assert.Equal(1190m, settlement.Amount);
        var settled = await Service<IInvoiceAppService>().GetAsync(invoice.Id);
        Assert.Equal(InvoiceStatus.Paid, settled.Status);
        Assert.Equal(0m, settled.Outstanding);
    }

    // Cancelling the form answers false and records nothing
    [AvaloniaFact]
    public async Task A_cancelled_receipt_returns_false_and_records_nothing()
    {
        await MasterAsync();
        var invoice = await IssuedSaleAsync();

        var (form, opening) = await OpenReceiptAsync(invoice.Id);
        // Cancelling makes the opening task answer false. No settlement is recorded and the
        // invoice stays Issued.
        await form.CancelButtonCommand.Execute();
        Assert.False(await opening);

        Assert.Empty(await Service<ICashierAppService>().GetInvoiceSettlementsAsync(invoice.Id));
        Assert.Equal(InvoiceStatus.Issued, (await Service<IInvoiceAppService>().GetAsync(invoice.Id)).Status);
    }
}
