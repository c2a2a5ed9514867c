/*
 * Shows accounting pages the way a user meets them. Each view model's view comes from the
 * program's registry and sits in a 1200 by 800 headless window, where it is checked for what it
 * actually draws. ShownAsync waits for lazy-loaded view models before returning the view. Texts
 * collects the visible text after a layout pass. The tests therefore assert on rendered text,
 * footer buttons and grid rows, not on view model state alone.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CytaVex.Accounting;
using CytaVex.Apps.MVVM.Controls;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.Startup;
using CytaVex.Apps.Tests;
using CytaVex.Modules.Accounting.ViewModels;
using CytaVex.Modules.Accounting.ViewModels.Treasury;
using Microsoft.Extensions.DependencyInjection;
using System.Reactive.Linq;

using static CytaVex.Modules.Chantier.Tests.ChantierJobTests;

namespace CytaVex.Modules.Chantier.Tests;

/// <summary>Accounting pages as a user sees them: their view from the program's registry, in a window.</summary>
public class AccountingScreenJobTests
{
    private static async Task Until(Func<bool> done)
    {
        // Polls up to 400 times at 25 ms, about ten seconds, pumping the UI dispatcher on each
        // pass. The final assert fails on timeout.
        for (var i = 0; i < 400 && !done(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
        Assert.True(done());
    }

    private static async Task<Control> ShownAsync(object viewModel)
    {
        var view = Assert.IsAssignableFrom<Control>(AppBootstrapper.Views.TryCreateViewFor(viewModel.GetType()));
        view.DataContext = viewModel;
        new Window { Content = view, Width = 1200, Height = 800 }.Show();
        // Waits for view models derived from LazyLoadedViewModelBase to finish loading; any other
        // view model is taken as ready.
        await Until(() => viewModel is not Apps.MVVM.ViewModels.LazyLoadedViewModelBase lazy || lazy.IsLoaded);
        Dispatcher.UIThread.RunJobs();
        return view;
    }

    private static List<string> Texts(Control view)
    {
        // A layout pass runs first so visibility reflects the current bindings, and only
        // effectively visible text blocks count.
        view.UpdateLayout();
        return view.GetVisualDescendants().OfType<TextBlock>().Where(t => t.IsEffectivelyVisible).Select(t => t.Text).ToList();
    }

    // The chart of accounts pages by 10, and its footer leads to the next page
    [AvaloniaFact]
    public async Task The_chart_of_accounts_reaches_its_second_page_from_the_footer()
    {
        var master = await SignedIn.MasterAsync();
        var chart = Create<ChartOfAccountsViewModel>(master);
        var view = await ShownAsync(chart);
        // The first page of the chart must hold exactly 10 accounts.
        await Until(() => chart.Accounts.Count == 10);
        var first = chart.Accounts.Select(a => a.Code).ToList();

        // The next button is found inside the pagination footer by its bound command, so the
        // footer's own wiring is what gets exercised.
        var next = view.GetVisualDescendants().OfType<PaginationFooter>().Single()
            .GetVisualDescendants().OfType<Button>().Single(b => b.Command == chart.NextPageCommand);
        next.Command.Execute(null);
        // The page has changed once the first account code is not one from the first page. The new
        // first account's name must then be on screen.
        await Until(() => chart.Accounts.Count > 0 && !first.Contains(chart.Accounts[0].Code));
        Assert.Contains(chart.Accounts[0].Name, Texts(view));
    }

    // The VAT return's page loads its markup and draws its months
    [AvaloniaFact]
    public async Task The_VAT_page_draws_its_months()
    {
        await SignedIn.MasterAsync();
        var page = Create<VatDeclarationViewModel>();
        var view = await ShownAsync(page);
        // A full year of 12 months must load before the first month's name is looked for.
        await Until(() => page.Months.Count == 12);
        Dispatcher.UIThread.RunJobs();
        Assert.Contains(page.Months[0].MonthName, Texts(view));
    }

    // Pages whose lists are loaded when their view is built (as on coming back to them) draw
    // their rows, not only their header
    [AvaloniaFact]
    public async Task Pages_shown_with_their_lists_loaded_draw_their_rows()
    {
        var master = await SignedIn.MasterAsync();
        // The master page's notification list must exist before any entry is posted.
        await Until(() => master.NotificationList is not null);
        var chart = await ApplicationServiceProvider.CreatePerCallService<IAccountAppService>().GetChartAsync();
        foreach (var day in new[] { 8, 9 })
        {
            // Two balanced entries of 950, debit 61 and credit 40, dated 8 and 9 February 2027,
            // give the February review something to report.
            var entry = new JournalEntry { Date = new DateTime(2027, 2, day), Description = "Location nacelle", JournalCode = JournalCode.OD };
            entry.Lines.Add(new JournalLine { AccountId = chart.Single(a => a.Code == "61").Id, Debit = 950m });
            entry.Lines.Add(new JournalLine { AccountId = chart.Single(a => a.Code == "40").Id, Credit = 950m });
            await ApplicationServiceProvider.CreatePerCallService<IJournalAppService>().CreateEntryAsync(entry);
        }
        var review = Create<LedgerReviewViewModel>(master);
        review.From = new DateTime(2027, 2, 1);
        review.To = new DateTime(2027, 2, 28);
        await review.RunCommand.Execute();
        var treasury = Create<TreasuryViewModel>(master);
        var close = Create<FiscalYearCloseViewModel>(master);
        var forecast = Create<CashFlowForecastViewModel>(master);
        // All four lists are loaded before any view is built, which is the case under test.
        await Until(() => review.Alerts.Count > 0 && treasury.IsLoaded && close.Years.Count > 0 && forecast.IsLoaded && forecast.HasBuckets);

        foreach (object viewModel in new object[] { treasury, close, review, forecast })
        {
            var view = await ShownAsync(viewModel);
            view.UpdateLayout();
            var rows = view.GetVisualDescendants().OfType<DataGridRow>().ToList();
            Assert.NotEmpty(rows);
            // A page drawing only its header would have no rows, and a collapsed row would have
            // zero height.
            Assert.All(rows, row => Assert.True(row.Bounds.Height > 0, viewModel.GetType().Name));
        }
    }

    // Loans: posting the dues tells on the page what was posted
    [AvaloniaFact]
    public async Task The_loans_page_shows_what_posting_the_dues_did()
    {
        var master = await SignedIn.MasterAsync();
        var loans = Create<LoansViewModel>(master);
        var view = await ShownAsync(loans);
        await loans.PostDueCommand.Execute();
        // ErrorMessage is the failure message here, so a failed posting shows why.
        Assert.True(loans.HasMessage, loans.ErrorMessage);
        Assert.Contains(loans.Message, Texts(view));
    }
}
