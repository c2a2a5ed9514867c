/*
 * Checks the text of the purchases alert for a framework contract that is nearly used up. The test
 * creates a supplier, a programme and a contract with a 15 000 ceiling, then saves one draft
 * purchase order against the contract. It then reads the alert service's notifications. The random
 * tag in each name keeps this run's supplier distinct, so the single-alert check finds its alert
 * among any others.
 */
using Avalonia.Headless.XUnit;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Carriers;
using CytaVex.Modules.Purchases.Services;
using CytaVex.Projects;
using CytaVex.Projects.Dtos;
using CytaVex.Purchases;
using CytaVex.Suppliers;

namespace CytaVex.Modules.Purchases.Tests;

/// <summary>The bell's alert of a framework contract near its ceiling gives the share consumed as a percentage.</summary>
public class FrameworkCeilingAlertTests
{
    private static T Service<T>() => ApplicationServiceProvider.CreatePerCallService<T>();

    // 14 280 ordered of a 15 000 ceiling: the alert reads "95,2 %" in the program's language
    [AvaloniaFact]
    public async Task The_near_ceiling_alert_gives_the_consumed_share_as_a_percentage()
    {
        await Session.MasterAsync();
        var tag = Guid.NewGuid().ToString("N")[..6];
        var supplier = await Service<ISupplierAppService>().CreateAsync(new Supplier
        {
            CompanyName = "Cimenterie " + tag, Email = "", Phone = "", Website = "", CompanyAddress = "", CompanyCity = "", TagIds = "",
        });
        var project = await Service<IProjectAppService>().CreateAsync(new CreateProjectDto { Name = "Résidence " + tag, Blocs = [] });
        var contract = await Service<IFrameworkContractService>().SaveAsync(new FrameworkContractDto { SupplierId = supplier.Id, Subject = "Ciment", Ceiling = 15_000m });
        // The order is 10 × 1200 = 12 000 before tax, or 14 280 with 19 % VAT. Since 14 280 / 15
        // 000 = 0.952, the alert must give 95.2 %.
        await Service<IPurchaseOrderAppService>().SaveDraftAsync(new CreatePurchaseOrderDto
        {
            SupplierId = supplier.Id, Carrier = new CarrierRef("promotion", project.Id), Subject = "Ciment bloc A", FrameworkContractId = contract.Id,
            Lines = [new PurchaseOrderLineDto { Designation = "Ciment CPJ 45", Quantity = 10, UnitPrice = 1200m, VatRate = 19 }],
        });

        var alerts = await ApplicationServiceProvider.CreateInstance<FrameworkContractAlertService>().GetNotificationsAsync();
        var alert = Assert.Single(alerts, a => a.Title.Contains(supplier.CompanyName));
        // The expected figure uses one optional decimal in the program's culture, so a culture
        // with a decimal comma gives "95,2". The space and percent sign follow it.
        Assert.Contains(95.2m.ToString("0.#", LanguageLocalizer.Instance.Culture) + " %", alert.Detail);
    }
}
