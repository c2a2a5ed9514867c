using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Cashiers;
using CytaVex.Modules.Cashier.ViewModels;

namespace CytaVex.Modules.Cashier;

/// <summary>
/// What other modules open of the cash register: the receipt (encaissement) of an invoice, on the
/// movement form prefilled from it.
/// </summary>
public class CashierUiHost : ICashierUiHost
{
    public async Task<bool> OpenInvoiceReceiptAsync(Guid invoiceId)
    {
        var form = (AddCashierViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(AddCashierViewModel), new InvoiceReceiptContext(invoiceId));
        form.PageName = "AddNewCashier";
        return await SlidingContentService.Instance.OpenSlidingContentAsync(form, false, false) is not null;
    }
}
