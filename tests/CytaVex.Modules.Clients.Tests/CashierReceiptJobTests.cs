/*
 * Drives the cashier screens after signing in, and checks receipts, the deletion rules and cheque
 * states. RecordAsync saves an incoming movement through the add form and reads it back by a
 * unique comment tag. The tests then open the overview, list, treasury and Home alert view models
 * on that stored movement, and wait on each through Loaded before using it. Checks either narrow a
 * list by the tag or compare a count before and after, as with ChequesInHand, rather than relying
 * on absolute totals.
 */
using System.Reactive.Linq;
using Avalonia.Headless.XUnit;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Cashiers;
using CytaVex.Cashiers.Dtos;
using CytaVex.Modules.Accounting.ViewModels.Treasury;
using CytaVex.Modules.Cashier.ViewModels;
using CytaVex.Modules.Home.ViewModels;
using CytaVex.Projects;
using CytaVex.Projects.Dtos;
using CytaVex.Purchases;
using CytaVex.Suppliers;
using static CytaVex.Modules.Clients.Tests.ClientJobTests;
using static CytaVex.Modules.Clients.Tests.ClientRecordJobTests;

namespace CytaVex.Modules.Clients.Tests;

/// <summary>The cash register's movement page and cheque portfolio, behind the login.</summary>
public class CashierReceiptJobTests
{
    /// <summary>
    /// Asks the provider again on each use, so this helper keeps no service instance between steps.
    /// </summary>
    private static T Service<T>() => ApplicationServiceProvider.CreatePerCallService<T>();

    /// <summary>Records a movement through the form, as "+" does, and returns it as stored.</summary>
    private static async Task<GetCashierDto> RecordAsync(CashierType means, decimal amount, DateTime date)
    {
        // Each call makes a new project, named with six characters of a fresh GUID so that names
        // differ between calls.
        var project = await Service<IProjectAppService>().CreateAsync(new CreateProjectDto { Name = "Résidence " + Guid.NewGuid().ToString("N")[..6], Blocs = [] });
        // The tag, stored as the comment, is the only key used to find this movement again on the
        // read-back below.
        var tag = "CA-" + Guid.NewGuid().ToString("N")[..8];
        var form = ApplicationServiceProvider.CreateInstance<AddCashierViewModel>();
        // The form fills ProjectList on its own. Selecting before then would fail on the
        // null-forgiving access, so the helper waits for the list first. Until gives up after
        // about 5 seconds, that is 100 waits of 50 ms.
        await Until(() => form.ProjectList is not null);
        form.SelectedTransactionType = TransactionType.In;
        form.SelectedCashierType = means;
        form.SelectedProject = form.ProjectList!.Single(p => p.Id == project.Id);
        form.CashierLocal.Amount = amount;
        form.CashierLocal.Comment = tag;
        form.SelectedDate = date;
        await form.SaveButtonCommand.Execute();
        // Reads up to 1000 movements without paging and keeps the one carrying the tag. Single
        // fails if the save stored nothing or stored the tag twice.
        return (await Service<ICashierAppService>().GetCashiersAsync(new PagedCashierResultRequestDto { IsPageResult = false, MaxResultCount = 1000 }))
            .Items.Single(c => c.Comment == tag);
    }

    // The movement's page prints its receipt; a movement without a nature gets no receipt
    [AvaloniaFact]
    public async Task The_movement_page_prints_its_receipt_and_refuses_one_without_a_nature()
    {
        await MasterAsync();
        var stored = await RecordAsync(CashierType.Cash, 1200m, DateTime.Today);
        // The overview is built from the stored DTO and is used only once IsLoaded is true.
        var page = await Loaded(ApplicationServiceProvider.CreateInstance<CashierOverviewViewModel>(stored));

        // The expected name is built from the stored reference, and the print command is passed as
        // the action to watch.
        await PdfOfAsync("recu-" + stored.Reference, async () => await page.PrintCommand.Execute());
        // Passing SaveErrorText as the message makes a failed assertion show the page's own error
        // text.
        Assert.False(page.IsShowSaveError, page.SaveErrorText);

        // The movement is created straight through the service, because the form always sets
        // TransactionType.In and so cannot produce a movement without a nature.
        var noNature = await Service<ICashierAppService>().CreateAsync(new CreateCashierDto
        {
            TransactionType = TransactionType.None, CashierType = CashierType.Cash, Amount = 10m, Date = DateTime.Today,
        });
        var other = await Loaded(ApplicationServiceProvider.CreateInstance<CashierOverviewViewModel>(noNature));
        await other.PrintCommand.Execute();
        // Printing is refused through the page's error state rather than by throwing.
        Assert.True(other.IsShowSaveError);
        Assert.Equal(LanguageLocalizer.Instance["ReceiptNeedsANature"], other.SaveErrorText);
    }

    // A movement that settles a supplier stays; a plain one leaves the list and its totals
    [AvaloniaFact]
    public async Task A_supplier_settlement_is_not_deleted_and_a_plain_movement_leaves_the_register()
    {
        await MasterAsync();
        var supplier = await Service<ISupplierAppService>().CreateAsync(new Supplier { CompanyName = "Ciments " + Guid.NewGuid().ToString("N")[..6], Phone = "0550112233" });
        var dues = Service<ISupplierDueAppService>();
        var due = await dues.CreateAdHocAsync(new CreateAdHocDueDto { SupplierId = supplier.Id, Label = "Acompte ciment", Amount = 800m, DueDate = DateTime.Today });
        // The due of 800 is paid in full in cash, and Executed reports that the payment went
        // through.
        var paid = await dues.PayAsync(new PayDueDto { DueId = due.Id, Amount = 800m, Method = CashierType.Cash });
        Assert.True(paid.Executed);
        // The one payment's CashierId is the movement the payment created. Single fails unless
        // exactly one payment exists, and Value throws if no movement was linked.
        var settlementId = (await dues.GetPaymentsAsync(due.Id)).Single().CashierId!.Value;

        var page = await Loaded(ApplicationServiceProvider.CreateInstance<CashierOverviewViewModel>(
            await Service<ICashierAppService>().GetAsync(settlementId)));
        await page.DeleteCommand.Execute();
        Assert.Equal(LanguageLocalizer.Instance["CashierIsSupplierSettlement"], page.SaveErrorText);
        // The refusal leaves the stored settlement unflagged.
        Assert.False((await Service<ICashierAppService>().GetFullCashierDetails(settlementId)).IsRemoved);

        // The confirmed deletion runs the service's delete (the dialog needs the desktop's main window).
        var plain = await RecordAsync(CashierType.Cash, 450m, DateTime.Today);
        await Service<ICashierAppService>().DeleteAsync(plain.Id);
        // The register keeps it as removed, out of its totals.
        var list = await Loaded(ApplicationServiceProvider.CreateInstance<CashierViewModel>());
        // Searching by the tag narrows the list to this one movement before the filter is applied.
        list.SearchText = plain.Comment;
        await list.FilterCashierVm.FilterButtonCommand.Execute(null!);
        Assert.True(Assert.Single(list.CashierList).IsRemoved);
        // With only the removed row of 450 in the list, an in-total of 0 shows that removed rows
        // are left out of the totals.
        Assert.Equal(0m, list.InMoneyAmount);
    }

    // Cheques: a cheque held past the reminder days shows on the treasury page and the Home alerts
    // until the register's row action marks it deposited; a bounced one is flagged on Home.
    [AvaloniaFact]
    public async Task A_cheque_in_hand_feeds_treasury_and_home_alerts_until_deposited_and_a_bounce_is_flagged()
    {
        var master = await MasterAsync();
        // Dated 30 days back so the cheque is already past the reminder days when the treasury
        // counts it.
        var cheque = await RecordAsync(CashierType.Cheque, 4000m, DateTime.Today.AddDays(-30));
        Assert.Equal(ChequeStatus.NotDeposited, cheque.ChequeStatus);

        var treasury = await Loaded(ApplicationServiceProvider.CreateInstance<TreasuryViewModel>());
        // Kept as a baseline, because other stored cheques can also be in hand.
        var inHand = treasury.ChequesInHand;
        Assert.True(treasury.ChequesOverdue >= 1);
        var home = await Loaded(ApplicationServiceProvider.CreateInstance<AlertsWidgetViewModel>(master));
        // The Home alert for overdue cheques points to the treasury page and uses the gold brush.
        Assert.Contains(home.Alerts, a => a.PageTarget == "TreasuryViewModel" && a.BrushKey == "GoldBrush");

        var list = await Loaded(ApplicationServiceProvider.CreateInstance<CashierViewModel>());
        await list.MarkChequeDepositedCommand.Execute(cheque);
        Assert.Equal(ChequeStatus.Deposited, (await Service<ICashierAppService>().GetFullCashierDetails(cheque.Id)).ChequeStatus);
        // The treasury's counts are read again only by InitializeAsync, so it is re-run before
        // comparing.
        await treasury.InitializeAsync();
        // Depositing the cheque takes exactly one cheque out of hand, for example 5 before and 4
        // after.
        Assert.Equal(inHand - 1, treasury.ChequesInHand);

        await list.MarkChequeBouncedCommand.Execute(cheque);
        await home.RefreshCommand.Execute();
        // The alert is matched by its ending, so whatever comes before the localized phrase does
        // not matter.
        Assert.Contains(home.Alerts, a => a.Text.EndsWith(LanguageLocalizer.Instance["AlertChequesBounced"]));

        // Only a cheque carries a cheque status.
        var cash = await RecordAsync(CashierType.Cash, 100m, DateTime.Today);
        // Marking a cash movement as cleared must fail, and the next check shows it also stores no
        // cheque status.
        await Assert.ThrowsAnyAsync<Exception>(async () => await list.MarkChequeClearedCommand.Execute(cash));
        Assert.Null((await Service<ICashierAppService>().GetFullCashierDetails(cash.Id)).ChequeStatus);
    }
}
