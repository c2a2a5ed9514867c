/*
 * Runs the accounting module end to end as a signed-in master user. It covers a VAT return fed by
 * a posted sale and a recorded purchase, then locked to the month's end, and a manual journal
 * entry that must balance. Every accounting view model and menu page is also opened through the
 * program's view registry. View models are built by Create from a new service scope with any extra
 * constructor arguments. Until pumps the UI dispatcher while polling, so asynchronous loads finish
 * before the asserts run.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using CytaVex.Accounting;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.Startup;
using CytaVex.Apps.Tests;
using CytaVex.Company;
using CytaVex.Modules.Accounting.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using System.Reactive.Linq;

namespace CytaVex.Modules.Chantier.Tests;

/// <summary>Jobs of the accounting module whose screens are in the build.</summary>
public class AccountingJobTests
{
    /// <summary>
    /// ActivatorUtilities fills constructor parameters from the new scope and takes those given in
    /// args, such as the master page, from args.
    /// </summary>
    private static T Create<T>(params object[] args) =>
        (T)ActivatorUtilities.CreateInstance(ApplicationServiceProvider.CreateScope().ServiceProvider, typeof(T), args);

    private static async Task Until(Func<bool> done)
    {
        // Polls up to 200 times at 25 ms, about five seconds, running the dispatcher's jobs each
        // time so UI-thread continuations progress. The final assert turns a timeout into a
        // failure.
        for (var i = 0; i < 200 && !done(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
        Assert.True(done());
    }

    // The month's VAT from a posted sale, the G50 of that month, and the lock of the period
    [AvaloniaFact]
    public async Task The_VAT_return_shows_a_sale_of_the_month_and_locks_the_period_up_to_its_end()
    {
        await SignedIn.MasterAsync();
        var chart = await ApplicationServiceProvider.CreatePerCallService<IAccountAppService>().GetChartAsync();
        var date = new DateTime(2025, 3, 14);
        // A sale of 1000 net at 19% on 14 March 2025, posted against accounts 70 and 41, collects
        // 1000 × 0.19 = 190 of VAT.
        await ApplicationServiceProvider.CreatePerCallService<IVatAppService>().PostSaleAsync(date, 1000m, 19,
            chart.Single(a => a.Code == "70").Id, chart.Single(a => a.Code == "41").Id, "Vente lot B12", "F-2025-031");

        var page = Create<VatDeclarationViewModel>();
        await Until(() => page.IsLoaded);
        while (page.Year > 2025) await page.PreviousYearCommand.Execute();
        while (page.Month > 3) await page.PreviousMonthCommand.Execute();
        while (page.Month < 3) await page.NextMonthCommand.Execute();
        // Waiting for the G50 of month 3 makes sure the last navigation has reloaded before the
        // month's figures are read.
        await Until(() => page.IsLoaded && page.G50 is { Month: 3 });

        Assert.Equal(190m, page.Months.Single(month => month.Dto.Month == 3).Collected);

        // A purchase recorded from the return's panel: refused without an amount, then posted.
        var record = Create<RecordVatEntryViewModel>();
        await Until(() => record.IsLoaded && record.Rates.Count > 0);
        record.IsSale = false;
        record.RecordDate = date;
        record.RecordRate = record.Rates.Single(rate => rate.Percent == 19);
        // The first save has no net amount or accounts, so it must be refused with the localized
        // incomplete message.
        await record.SaveCommand.Execute();
        Assert.Equal(LanguageLocalizer.Instance["RecordVatEntryIncomplete"], record.RecordError);
        record.RecordNet = 400m;
        record.RecordResultAccount = record.ResultAccounts.First(a => a.Code.StartsWith("6"));
        record.RecordCounterpart = record.CounterpartAccounts.First(a => a.Code.StartsWith("40"));
        await record.SaveCommand.Execute();
        Assert.True(record.IsRecorded);
        await page.RefreshCommand.Execute();
        await Until(() => page.IsLoaded);
        // The purchase of 400 net at 19% adds 400 × 0.19 = 76 of deductible VAT. The G50's
        // collected total stays at the sale's 190.
        Assert.Equal(76m, page.Months.Single(month => month.Dto.Month == 3).Deductible);
        Assert.Equal(190m, page.G50!.TotalCollected);
        Assert.False(page.IsMonthLocked);

        // Locking asks for confirmation first, and only the confirm command locks the period.
        await page.AskLockMonthCommand.Execute();
        Assert.True(page.IsLockConfirmOpen);
        await page.ConfirmLockMonthCommand.Execute();
        await Until(() => page.IsLoaded);
        Assert.True(page.IsMonthLocked);
        // Locking March locks the company's accounting up to that month's last day, 31 March 2025.
        Assert.Equal(new DateTime(2025, 3, 31), await ApplicationServiceProvider.CreatePerCallService<ICompanyService>().GetAccountingLockedUntilAsync());

        foreach (object viewModel in new object[] { page, record })
        {
            // Each view comes from the program's registry for its view model's type.
            // IsMeasureValid after the dispatcher runs shows the view was laid out in the window.
            var view = Assert.IsAssignableFrom<Control>(AppBootstrapper.Views.TryCreateViewFor(viewModel.GetType()));
            view.DataContext = viewModel;
            var window = new Window { Content = view, Width = 1200, Height = 800 };
            window.Show();
            Dispatcher.UIThread.RunJobs();
            Assert.True(view.IsMeasureValid);
            window.Close();
        }
    }

    // An entry that does not balance is refused with the journal's message; a balanced one is posted
    [AvaloniaFact]
    public async Task A_manual_journal_entry_posts_only_when_it_balances()
    {
        await SignedIn.MasterAsync();
        var entry = Create<NewJournalEntryViewModel>();
        await Until(() => entry.IsLoaded && entry.Accounts.Count > 0);
        entry.EntryDate = new DateTime(2026, 2, 10);
        entry.Description = "Frais bancaires";
        entry.DraftLines[0].Account = entry.Accounts.First(a => a.Code.StartsWith("6"));
        entry.DraftLines[0].Debit = 35m;
        entry.DraftLines[1].Account = entry.Accounts.First(a => a.Code == "512");
        // A debit of 35 against a credit of 30 leaves 5 unbalanced, so the save must create
        // nothing and report the journal's message.
        entry.DraftLines[1].Credit = 30m;
        await entry.SaveCommand.Execute();
        Assert.Null(entry.Created);
        Assert.Contains("not balanced", entry.Error);

        // With a credit of 35 both sides match, and the entry is posted with its two lines.
        entry.DraftLines[1].Credit = 35m;
        await entry.SaveCommand.Execute();
        Assert.NotNull(entry.Created);
        var posted = await ApplicationServiceProvider.CreatePerCallService<IJournalAppService>().GetEntryAsync(entry.Created!.Id);
        Assert.Equal(2, posted.Lines.Count);
        Assert.Equal(35m, posted.Lines.Sum(line => line.Debit));
    }

    [AvaloniaFact]
    public async Task The_accounting_screens_in_the_build_open_through_the_program_view_registry()
    {
        var master = await SignedIn.MasterAsync();
        object[] viewModels =
        [
            Create<JournalViewModel>(master),
            Create<NewJournalEntryViewModel>(),
            Create<FixedAssetsViewModel>(master),
            Create<AddEditFixedAssetViewModel>(),
            Create<FiscalYearCloseViewModel>(master),
            Create<FinancialStatementsViewModel>(master),
        ];
        foreach (var viewModel in viewModels)
        {
            var view = Assert.IsAssignableFrom<Control>(AppBootstrapper.Views.TryCreateViewFor(viewModel.GetType()));
            view.DataContext = viewModel;
            var window = new Window { Content = view, Width = 1200, Height = 800 };
            window.Show();
            // Lazy-loaded view models are waited on until loaded, while others go straight to
            // layout. A failure names the view model type.
            await Until(() => viewModel is not CytaVex.Apps.MVVM.ViewModels.LazyLoadedViewModelBase lazy || lazy.IsLoaded);
            Dispatcher.UIThread.RunJobs();
            Assert.True(view.IsMeasureValid, viewModel.GetType().Name);
            window.Close();
        }
    }
    // The accounting pages the module adds to the menu open from the master page, each with its view.
    [AvaloniaFact]
    public async Task The_accounting_menu_pages_open_from_the_master_page()
    {
        var master = await SignedIn.MasterAsync();
        var pages = AppBootstrapper.Modules.MenuContributions
            .Where(c => c.PageViewModelType.Assembly == typeof(LedgerViewModel).Assembly).ToList();
        Assert.Contains(pages, c => c.PageViewModelType == typeof(LedgerViewModel));
        Assert.Contains(master.MenuItems, item => item.Type == typeof(LedgerViewModel));
        foreach (var page in pages)
        {
            await master.NavigateToPageAsync(page.PageViewModelType);
            // Navigation pushes the page, so the last view model on the router's stack is the one
            // just opened.
            var viewModel = master.Router.NavigationStack.Last();
            Assert.IsType(page.PageViewModelType, viewModel);
            var view = Assert.IsAssignableFrom<Control>(AppBootstrapper.Views.TryCreateViewFor(page.PageViewModelType));
            view.DataContext = viewModel;
            var window = new Window { Content = view, Width = 1200, Height = 800 };
            window.Show();
            Dispatcher.UIThread.RunJobs();
            Assert.True(view.IsMeasureValid, page.PageViewModelType.Name);
            window.Close();
        }
    }
}
