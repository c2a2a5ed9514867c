/*
 * Drives the accounting module's ledger, lettering, journal, year closing, treasury,
 * reconciliation, depreciation, review, loan and forecast features end to end on a headless
 * Avalonia UI thread, working the view models as a user would and checking the outcome through the
 * application services. Every Avalonia test first awaits Master, so the signed-in master page has
 * finished its first notification pass, and then posts balanced entries through Post, which
 * resolves account codes against the chart. Asynchronous loads are awaited with Until, which pumps
 * the dispatcher and polls a condition. The race tests wrap a real service in the Held proxy so
 * that one chosen call waits on a TaskCompletionSource while a later request overtakes it. They
 * then release it and use Settle to let the late answer's continuations run before asserting.
 */
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using CytaVex.Accounting;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.Tests;
using CytaVex.Company;
using CytaVex.Domain;
using CytaVex.Modules.Accounting.ViewModels;
using CytaVex.Modules.Accounting.ViewModels.Treasury;
using CytaVex.Treasury;
using Microsoft.Extensions.DependencyInjection;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

namespace CytaVex.Modules.Chantier.Tests;

/// <summary>Ledger, closing and treasury jobs of the accounting module.</summary>
public class LedgerTreasuryJobTests
{
    /// <summary>
    /// Builds T with ActivatorUtilities in a fresh scope of the application's provider. Constructor
    /// parameters that match the explicit args take those values, and the rest are resolved from
    /// the scope. This is how a test hands a Held proxy's Service, or the master page, to a view
    /// model in place of the registered dependency.
    /// </summary>
    private static T Create<T>(params object[] args) =>
        (T)ActivatorUtilities.CreateInstance(ApplicationServiceProvider.CreateScope().ServiceProvider, typeof(T), args);

    /// <summary>
    /// Resolves a service through the application's per-call factory; the tests use it for direct
    /// calls that bypass the view models.
    /// </summary>
    private static T Service<T>() where T : class => ApplicationServiceProvider.CreatePerCallService<T>();

    /// <summary>
    /// Polls done at most 200 times, with a 25 ms delay after each round, so a condition gets about
    /// five seconds of waiting in all. The loop stops early as soon as done returns true.
    /// </summary>
    private static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 200 && !done(); i++)
        {
            // Runs whatever has been posted to the UI thread so far, so view-model work that
            // marshals back to it can complete between two checks.
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
        // Checked again after the loop, so a condition that never became true fails the test
        // instead of passing silently.
        Assert.True(done());
    }

    /// <summary>Lets the UI thread run what a late answer set going.</summary>
    private static async Task Settle()
    {
        // Unlike Until, this waits a fixed eight rounds of about 25 ms with no condition. The
        // tests that use it then assert that something did not change, so there is nothing to poll
        // for.
        for (var i = 0; i < 8; i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
    }

    /// <summary>Signed in, once the master page's first notification pass (which opens the main bank account) is over.</summary>
    private static async Task<CytaVex.Apps.ViewModels.Home.MasterPageViewModel> Master()
    {
        var master = await SignedIn.MasterAsync();
        // A non-null NotificationList marks the end of the first notification pass. Waiting for it
        // keeps that pass from interleaving with the bank accounts and entries the test creates
        // next.
        await Until(() => master.NotificationList is not null);
        return master;
    }

    /// <summary>
    /// Looks up an account's Id by its exact code in the full chart. Single throws if the code is
    /// absent or appears twice, so callers must pass codes the chart holds exactly once.
    /// </summary>
    private static async Task<Guid> Account(string code) =>
        (await Service<IAccountAppService>().GetChartAsync()).Single(a => a.Code == code).Id;

    /// <summary>Posts a balanced entry through the journal: each line is (account code, debit, credit).</summary>
    private static async Task<JournalEntry> Post(DateTime date, string description, params (string Code, decimal Debit, decimal Credit)[] lines)
    {
        // Every entry posted here uses the OD journal code, and each line's account Id is looked
        // up one at a time before the entry goes to CreateEntryAsync. Post does not check the
        // balance itself: each caller passes equal debits and credits, for example 1200 debit on
        // 41 against 1200 credit on 70. The returned entry supplies the Id, Lines and Reference
        // the tests rely on.
        var entry = new JournalEntry { Date = date, Description = description, JournalCode = JournalCode.OD };
        foreach (var (code, debit, credit) in lines)
            entry.Lines.Add(new JournalLine { AccountId = await Account(code), Debit = debit, Credit = credit });
        return await Service<IJournalAppService>().CreateEntryAsync(entry);
    }

    // An account's ledger with its running balance, the trial balance, and a sale lettered with its payment
    [AvaloniaFact]
    public async Task The_ledger_shows_running_balances_and_the_lettering_pairs_a_sale_with_its_payment()
    {
        var master = await Master();
        var sale = await Post(new DateTime(2026, 5, 2), "Vente lot L-07", ("41", 1200m, 0), ("70", 0, 1200m));
        var payment = await Post(new DateTime(2026, 5, 20), "Règlement lot L-07", ("512", 1200m, 0), ("41", 0, 1200m));
        var client = await Account("41");

        // The explicit Guid? cast lets ActivatorUtilities match the nullable account parameter, so
        // the ledger opens on account 41 next to the master page.
        var ledger = Create<LedgerViewModel>(master, (Guid?)client);
        await Until(() => ledger.IsLoaded);
        var saleLine = ledger.Lines.Single(l => l.Label == "Vente lot L-07");
        var paymentLine = ledger.Lines.Single(l => l.Label == "Règlement lot L-07");
        // The payment credits 41 by the 1200 the sale debited, so its running balance is the sale
        // line's minus 1200, for example 1200 then 0 on an account that starts empty. Only the
        // difference is checked, so the assertion does not depend on what the account already
        // held.
        Assert.Equal(saleLine.Balance - 1200m, paymentLine.Balance);
        // The trial balance is read after it is opened; the row for 41 must equal the shown lines'
        // total debit minus their total credit.
        ledger.IsTrialBalanceOpen = true;
        var clients = ledger.TrialBalance.Single(r => r.Code == "41");
        Assert.Equal(ledger.Lines.Sum(l => l.Debit) - ledger.Lines.Sum(l => l.Credit), clients.Balance);

        // The ledger's lettering button opens the lettering panel on the ledger's account.
        LetteringViewModel? lettering = null;
        // The lettering panel is not returned by the command. It is caught from the
        // sliding-content service's open event, and the handler is detached right after, so later
        // opens no longer set this variable.
        EventHandler<CytaVex.Apps.MVVM.Models.SlidingContent> seen = (_, content) => lettering = content.ContentVm as LetteringViewModel;
        SlidingContentService.Instance.OpenSlidingContentEvent += seen;
        // The command's task is kept and awaited only after the panel has been closed below.
        var panel = ledger.OpenLetteringCommand.Execute().ToTask();
        await Until(() => lettering is not null);
        SlidingContentService.Instance.OpenSlidingContentEvent -= seen;
        await Until(() => lettering!.IsLoaded && lettering.OpenLines.Count > 0);
        Assert.Equal(client, lettering!.SelectedAccount!.Id);
        var pair = lettering.OpenLines.Where(l => l.Dto.EntryId == sale.Id || l.Dto.EntryId == payment.Id).ToList();
        // Each of the two entries has one line on account 41. With only one of them selected, the
        // selection is 1200 on one side and does not net to zero, so CanLetter is false; selecting
        // the other line makes it true.
        pair[0].IsSelected = true;
        Assert.False(lettering.CanLetter);
        pair[1].IsSelected = true;
        Assert.True(lettering.CanLetter);
        await lettering.LetterCommand.Execute();
        // The new letter is found by the lot label both lines share and must hold both of them;
        // the sale line then leaves the open lines.
        var letter = Assert.Single(lettering.Letters, l => l.LinesText.Contains("L-07"));
        Assert.Equal(2, letter.Count);
        Assert.DoesNotContain(lettering.OpenLines, l => l.Dto.EntryId == sale.Id);

        // Unlettering returns the lines to the open list. They are selected and lettered again, so
        // the panel has a change to report when it closes.
        await lettering.UnletterCommand.Execute(letter);
        Assert.Contains(lettering.OpenLines, l => l.Dto.EntryId == sale.Id);
        lettering.OpenLines.Where(l => l.Dto.EntryId == sale.Id || l.Dto.EntryId == payment.Id).ToList().ForEach(row => row.IsSelected = true);
        await lettering.LetterCommand.Execute();

        // Closing the panel after a change reloads the ledger with the lines' letter.
        await lettering.CloseCommand.Execute();
        await panel;
        // Waits until every ledger line whose label ends in L-07 is shown as lettered, which
        // happens only after the ledger has reloaded.
        await Until(() => ledger.Lines.Where(l => l.Label.EndsWith("L-07")).All(l => l.IsLettered));
    }

    // An entry stamped during the last day of a period is read with that period
    [AvaloniaFact]
    public async Task The_entries_of_a_period_take_one_stamped_late_on_its_last_day()
    {
        await Master();
        // The period used here is last year's May.
        var year = DateTime.Today.Year - 1;
        var entry = await Post(new DateTime(year, 5, 31, 16, 30, 0), "Encaissement guichet", ("53", 90m, 0), ("70", 0, 90m));

        // The entry is stamped 16:30 on the period's last day, while the query's end date is
        // midnight of that day. The entry is found only if the range takes in the whole of the
        // last day.
        var entries = await Service<IJournalAppService>().GetEntriesAsync(new DateTime(year, 5, 1), new DateTime(year, 5, 31));

        Assert.Contains(entries, e => e.Id == entry.Id);
    }

    // Rules: lines that don't net to zero, or of two accounts, are refused by the service
    [AvaloniaFact]
    public async Task Lettering_refuses_unbalanced_lines_and_lines_of_two_accounts()
    {
        await Master();
        var sale = await Post(new DateTime(2026, 6, 3), "Vente lot L-09", ("41", 900m, 0), ("70", 0, 900m));
        var part = await Post(new DateTime(2026, 6, 9), "Acompte lot L-09", ("512", 500m, 0), ("41", 0, 500m));
        var lettering = Service<ILetteringService>();
        var client = await Account("41");
        var saleLine = sale.Lines.Single(l => l.AccountId == client).Id;

        // The 900 sale debit and the 500 deposit credit on 41 net to 400, so LetterAsync throws
        // with the key LetteringNotBalanced.
        var unbalanced = await Assert.ThrowsAsync<AppException>(() => lettering.LetterAsync([saleLine, part.Lines.Single(l => l.AccountId == client).Id]));
        Assert.Equal("LetteringNotBalanced", unbalanced.Message);
        // The sale's two lines do balance, 900 debit on 41 against 900 credit on 70, but they sit
        // on two accounts, so the refusal is LetteringSingleAccount instead.
        var twoAccounts = await Assert.ThrowsAsync<AppException>(() => lettering.LetterAsync([saleLine, sale.Lines.Single(l => l.AccountId != client).Id]));
        Assert.Equal("LetteringSingleAccount", twoAccounts.Message);
    }

    // An account picked while the previous one's lines are still on their way keeps its own lines
    [AvaloniaFact]
    public async Task Lettering_shows_the_lines_of_the_account_picked_last_when_the_one_before_answers_late()
    {
        await Master();
        var sale = await Post(new DateTime(2026, 8, 4), "Vente lot L-12", ("41", 800m, 0), ("70", 0, 800m));
        var purchase = await Post(new DateTime(2026, 8, 5), "Facture béton", ("61", 300m, 0), ("40", 0, 300m));
        var clients = await Account("41");
        // Only GetLinesAsync for account 41 is held. Every other call answers at once, including
        // the request for account 40's lines.
        var lettering = Held<ILetteringService>.Over(Service<ILetteringService>(),
            (method, args) => method.Name == nameof(ILetteringService.GetLinesAsync) && (Guid)args![0]! == clients);
        var panel = Create<LetteringViewModel>(lettering.Service);
        // Waits until the account list holds at least two entries, so that 41 and 40 can each be
        // picked.
        await Until(() => panel.IsLoaded && panel.Accounts.Count >= 2);

        panel.SelectedAccount = panel.Accounts.Single(a => a.Code == "41");
        // IsHolding turns true once the panel's request for account 41's lines reaches the proxy.
        await Until(() => lettering.IsHolding);
        // Picking 40 while 41's lines are still held starts a second load, which answers at once.
        panel.SelectedAccount = panel.Accounts.Single(a => a.Code == "40");
        await Until(() => panel.OpenLines.Any(l => l.Dto.EntryId == purchase.Id));
        // Releasing now makes 41's lines arrive after 40's are already shown. Answered followed by
        // Settle gives any late update time to run before the asserts that 40's purchase is still
        // listed and 41's sale is not.
        lettering.Release.SetResult();
        await Until(() => lettering.Answered);
        await Settle();

        Assert.Contains(panel.OpenLines, l => l.Dto.EntryId == purchase.Id);
        Assert.DoesNotContain(panel.OpenLines, l => l.Dto.EntryId == sale.Id);
    }

    // An account added from the chart's panel shows in the chart with its balance, then is deleted
    [AvaloniaFact]
    public async Task An_account_added_to_the_chart_shows_with_its_balance()
    {
        var master = await Master();
        var add = Create<AddAccountViewModel>();
        add.Code = "6226";
        // The first save has a code but no name or type, so the editor reports the localized
        // RequiredFields text.
        await add.SaveCommand.Execute();
        Assert.Equal(LanguageLocalizer.Instance["RequiredFields"], add.EditorError);
        add.Name = "Honoraires d'architecte";
        add.Type = AccountType.Expense;
        await add.SaveCommand.Execute();
        // Posts a 2500 debit on the new expense account 6226 against the bank account 512.
        await Post(new DateTime(2026, 7, 1), "Honoraires esquisse", ("6226", 2500m, 0), ("512", 0, 2500m));

        var chart = Create<ChartOfAccountsViewModel>(master);
        chart.SearchText = "6226";
        await Until(() => chart.Accounts.Count == 1);
        // For this account, with a single 2500 debit, the chart reports a RolledBalance of -2500.
        Assert.Equal(-2500m, chart.Accounts[0].RolledBalance);
        Assert.Equal(AccountType.Expense, chart.Accounts[0].Type);
    }

    // A posted entry is reversed from the journal page, the cash book is posted, and a recurring template
    // generates the month's entry once
    [AvaloniaFact]
    public async Task The_journal_reverses_an_entry_and_generates_recurring_entries_once_a_month()
    {
        var master = await Master();
        var rent = await Post(new DateTime(2026, 8, 4), "Loyer bureau août", ("61", 800m, 0), ("512", 0, 800m));
        var journal = Create<JournalViewModel>(master);
        await Until(() => journal.Entries.Count > 0);
        // Searching by the entry's Reference narrows the list to that one entry.
        journal.SearchText = rent.Reference;
        await Until(() => journal.Entries.Count == 1);
        var row = journal.Entries.Single();
        // Asking to reverse only opens the confirmation; the reversal happens on ConfirmReverse,
        // after a reason has been set.
        await journal.AskReverseCommand.Execute(row);
        Assert.True(journal.IsReverseConfirmOpen);
        journal.ReverseReason = "doublon";
        await journal.ConfirmReverseCommand.Execute();
        Assert.False(journal.IsReverseConfirmOpen);
        var entries = await Service<IJournalAppService>().GetEntriesAsync();
        Assert.True(entries.Single(e => e.Id == rent.Id).IsReversed);
        // The reversal is found through ReversalOfEntryId. It swaps the sides, so account 61,
        // debited 800 in the rent entry, is credited 800 in the reversal.
        var reversal = entries.Single(e => e.ReversalOfEntryId == rent.Id);
        Assert.Equal(800m, reversal.Lines.Single(l => l.AccountId == rent.Lines.Single(x => x.Debit > 0).AccountId).Credit);
        // A reversed entry can't be reversed again.
        await Assert.ThrowsAsync<InvalidOperationException>(() => Service<IJournalAppService>().ReverseEntryAsync(rent.Id));

        // The cash book: receipts not yet in the journal are posted, once.
        await journal.PostCashierCommand.Execute();
        // The cash book is posted twice; the second run finds nothing new, so its summary is the
        // localized LedgerAlreadyUpToDate text. The first run's result is not checked.
        await journal.PostCashierCommand.Execute();
        Assert.Equal(LanguageLocalizer.Instance["LedgerAlreadyUpToDate"], journal.PostingSummary);

        // Opening the recurring part loads the accounts used by the debit and credit pickers.
        await journal.ToggleRecurringCommand.Execute();
        await Until(() => journal.Accounts.Count > 0);
        journal.RecurringLabel = "Abonnement logiciel";
        journal.RecurringDebitAccount = journal.Accounts.Single(a => a.Code == "61");
        journal.RecurringCreditAccount = journal.Accounts.Single(a => a.Code == "512");
        journal.RecurringAmount = 49m;
        journal.RecurringDay = 5;
        await journal.SaveRecurringCommand.Execute();
        Assert.Contains(journal.RecurringTemplates, t => t.Label == "Abonnement logiciel");
        // Generating twice must give a different summary the second time. The query that follows,
        // from the first of this month to a month from today, must then find exactly one entry for
        // the template.
        await journal.GenerateRecurringCommand.Execute();
        var generated = journal.RecurringSummary;
        await journal.GenerateRecurringCommand.Execute();
        Assert.NotEqual(generated, journal.RecurringSummary);
        var month = await Service<IJournalAppService>().GetEntriesAsync(new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1), DateTime.Today.AddMonths(1));
        Assert.Single(month, e => e.Description?.Contains("Abonnement logiciel") == true || e.Reference?.Contains("Abonnement") == true);
    }

    // A finished year is reviewed and closed from the close page: result booked to 12 and carried to 11,
    // the year's export balances, then the year refuses entries
    [AvaloniaFact]
    public async Task Closing_a_year_books_its_result_and_then_refuses_entries_of_that_year()
    {
        var master = await Master();
        var companies = Service<ICompanyService>();
        // The company's lock date is saved before it is cleared, so the old year can take the
        // entries posted below.
        var lockedBefore = await companies.GetAccountingLockedUntilAsync();
        await companies.SetAccountingLockedUntilAsync(null);
        // Five years before the current year.
        var year = DateTime.Today.Year - 6 + 1;
        // The 5000 sale on 70 and the 3000 purchase on 60 give a result of 5000 - 3000 = 2000,
        // which the closing entry must credit to account 12.
        await Post(new DateTime(year, 3, 10), "Vente ancienne", ("41", 5000m, 0), ("70", 0, 5000m));
        await Post(new DateTime(year, 4, 10), "Achat ancien", ("60", 3000m, 0), ("40", 0, 3000m));

        var page = Create<FiscalYearCloseViewModel>(master);
        await Until(() => page.Years.Count > 0);
        var row = page.Years.Single(y => y.Year == year);
        // CloseYear only opens the confirmation; the test runs the pre-close review and expects
        // the localized clean text before it confirms.
        await page.CloseYearCommand.Execute(row);
        Assert.True(page.IsConfirmOpen);
        await page.RunReviewCommand.Execute();
        Assert.Equal(LanguageLocalizer.Instance["ReviewPreCloseClean"], page.ReviewResultText);
        await page.ConfirmCloseCommand.Execute();
        Assert.False(page.HasLastError, page.LastError);
        Assert.True(page.Years.Single(y => y.Year == year).IsClosed);
        Assert.Contains("2", page.LastResultSummary);
        // The closing entry is looked up by the reference CLOT- followed by the year, and exactly
        // one must exist.
        var closing = await Service<IJournalAppService>().GetEntriesByReferenceAsync($"CLOT-{year}");
        var result = await Account("12");
        Assert.Equal(2000m, Assert.Single(closing).Lines.Single(l => l.AccountId == result).Credit);

        // The test expects the export for the closed year to count four entries, with total debit
        // equal to total credit.
        var fec = await Service<IAccountingExportService>().BuildFecAsync(year);
        Assert.Equal(4, fec.EntryCount);
        Assert.Equal(fec.TotalDebit, fec.TotalCredit);

        // After the close, a June entry in the closed year is refused with an
        // InvalidOperationException whose message contains verrouillée.
        var refused = await Assert.ThrowsAsync<InvalidOperationException>(() =>
            Post(new DateTime(year, 6, 1), "Trop tard", ("61", 10m, 0), ("512", 0, 10m)));
        Assert.Contains("verrouillée", refused.Message);
        // Closing it twice, or closing the running year, is refused.
        await Assert.ThrowsAsync<InvalidOperationException>(() => Service<IFiscalYearService>().CloseYearAsync(year));
        // Closing the current year is refused as well.
        await Assert.ThrowsAsync<InvalidOperationException>(() => Service<IFiscalYearService>().CloseYearAsync(DateTime.Today.Year));
        // The saved lock is put back only when it was later than the closed year's 31 December;
        // otherwise the lock is not touched again.
        if (lockedBefore is { } locked && locked > new DateTime(year, 12, 31))
            await Service<ICompanyService>().SetAccountingLockedUntilAsync(locked);
    }

    // Bank accounts opened from the treasury panel, a transfer between them, the position that follows,
    // the transfer cancelled and an account deactivated
    [AvaloniaFact]
    public async Task A_transfer_between_two_bank_accounts_moves_the_treasury_position()
    {
        var master = await Master();
        // Saves a bank account through the editor, with its initial balance entered as text, then
        // reads it back from the treasury service by its label, which must be unique.
        async Task<BankAccountDto> Open(string label, string balance)
        {
            var editor = Create<AddEditBankAccountViewModel>(new BankAccountEditorContext(null));
            editor.Label = label;
            editor.BankName = "BNA";
            editor.InitialBalanceText = balance;
            await editor.SaveCommand.Execute();
            Assert.False(editor.HasError, editor.Error);
            return (await Service<ITreasuryService>().GetAccountsAsync()).Single(a => a.Label == label);
        }
        var main = await Open("Compte courant BNA", "10000");
        var works = await Open("Compte travaux BNA", "0");

        // Waits until at least two accounts are listed, so both the source and the target can be
        // chosen from the transfer's own list.
        var transfer = Create<NewTransferViewModel>();
        await Until(() => transfer.Accounts.Count >= 2);
        transfer.From = transfer.Accounts.Single(a => a.Id == main.Id);
        transfer.To = transfer.Accounts.Single(a => a.Id == works.Id);
        transfer.Amount = 2500m;
        // Moving 2500 from the account opened with 10000 to the one opened with 0 must leave 7500
        // and 2500. An empty EditorError means the save went through.
        await transfer.SaveCommand.Execute();
        Assert.Equal(string.Empty, transfer.EditorError);

        var treasury = Create<TreasuryViewModel>(master);
        await Until(() => treasury.IsLoaded && treasury.Accounts.Count >= 2);
        var balances = (await Service<ITreasuryService>().GetBalancesAsync()).Accounts;
        Assert.Equal(7500m, balances.Single(b => b.BankAccountId == main.Id).Balance);
        Assert.Equal(2500m, balances.Single(b => b.BankAccountId == works.Id).Balance);
        // The treasury page lists the transfer as a row, found by its amount and source account;
        // that row is used later to cancel it.
        var row = Assert.Single(treasury.Transfers, t => t.Dto.Amount == 2500m && t.Dto.FromBankAccountId == main.Id);

        // Back to the same account, or without an amount: refused with the service's message.
        transfer = Create<NewTransferViewModel>();
        await Until(() => transfer.Accounts.Count >= 2);
        // From and To are set to the same account, so the save is refused and the editor shows the
        // localized TransferSameAccount text.
        transfer.From = transfer.To = transfer.Accounts.Single(a => a.Id == main.Id);
        transfer.Amount = 10m;
        await transfer.SaveCommand.Execute();
        Assert.Equal(LanguageLocalizer.Instance["TransferSameAccount"], transfer.EditorError);

        // Cancelling the transfer brings the first account back to 10000. A second cancel, made
        // directly through the service, throws TransferAlreadyCancelled.
        await treasury.CancelTransferCommand.Execute(row);
        balances = (await Service<ITreasuryService>().GetBalancesAsync()).Accounts;
        Assert.Equal(10000m, balances.Single(b => b.BankAccountId == main.Id).Balance);
        var again = await Assert.ThrowsAsync<AppException>(() => Service<ITreasuryService>().CancelTransferAsync(row.Dto.Id));
        Assert.Equal("TransferAlreadyCancelled", again.Message);

        // A deactivated account takes no transfer; an account with movements can't be deleted.
        await treasury.DeactivateCommand.Execute(treasury.Accounts.Single(a => a.Dto.Id == works.Id));
        Assert.False(treasury.Accounts.Single(a => a.Dto.Id == works.Id).IsActive);
        var inactive = await Assert.ThrowsAsync<AppException>(() => Service<ITreasuryService>().TransferAsync(
            new CreateTransferDto { FromBankAccountId = main.Id, ToBankAccountId = works.Id, Amount = 5m, Date = DateTime.Today }));
        Assert.Equal("TransferAccountInactive", inactive.Message);
        var used = await Assert.ThrowsAsync<AppException>(() => Service<ITreasuryService>().DeleteAsync(main.Id));
        Assert.Equal("BankAccountHasMovements", used.Message);
    }

    // A pasted bank statement is paired with the bank account's posted line, kept on confirmation, then unmatched
    [AvaloniaFact]
    public async Task The_bank_reconciliation_pairs_a_statement_line_with_the_books_once()
    {
        var master = await Master();
        // The new bank account comes back with an AccountingCode, which Post uses directly as the
        // code of the line debited 650.
        var bank = await Service<ITreasuryService>().SaveAsync(new SaveBankAccountDto { Label = "Compte loyers STB", BankName = "STB" });
        await Post(new DateTime(2026, 9, 12), "Loyer reçu lot C3", (bank.AccountingCode, 650m, 0), ("41", 0, 650m));

        // The treasury page's reconciliation button opens the ledger on its reconciliation part.
        var treasury = Create<TreasuryViewModel>(master);
        // The command navigates rather than returning a page, so the ledger is taken as the last
        // view model on the master router's stack.
        await treasury.OpenReconciliationCommand.Execute();
        var ledger = Assert.IsType<LedgerViewModel>(master.Router.NavigationStack.Last());
        await Until(() => ledger.BankAccounts.Count > 0);
        ledger.ReconciliationAccount = ledger.BankAccounts.Single(a => a.Id == bank.Id);
        // The statement has a header and two semicolon-separated lines with decimal-comma amounts.
        // The 650,00 line pairs with the 650 posting, and the -12,50 fee has no line in the books,
        // so it appears in OnlyOnStatement as -12.50.
        ledger.StatementText = "Date;Libellé;Montant\n12/09/2026;VIR LOYER LOT C3;650,00\n14/09/2026;FRAIS TENUE;-12,50";
        await ledger.MatchStatementCommand.Execute();
        var match = Assert.Single(ledger.Proposed);
        Assert.Equal("Loyer reçu lot C3", match.Book.Label);
        Assert.Equal(-12.50m, Assert.Single(ledger.OnlyOnStatement).Amount);
        await ledger.ConfirmMatchesCommand.Execute();
        // Confirming the proposed match adds one row to the reconciliation history, which reloads
        // asynchronously.
        await Until(() => ledger.ReconHistory.Count == 1);

        // The same statement again: its line is already reconciled and nothing is proposed.
        await ledger.MatchStatementCommand.Execute();
        // Matching the same statement again proposes nothing, because its line is already
        // reconciled.
        Assert.Empty(ledger.Proposed);
        // Confirming the old match directly through the service returns 0, checked here as 0 + 1
        // == 1, so an already reconciled pair is not kept a second time.
        Assert.Equal(1, await Service<IBankReconciliationAppService>().ConfirmAsync(bank.Id, [match]) + 1);
        // Unmatching the one history row empties the history again.
        await ledger.UnmatchCommand.Execute(ledger.ReconHistory.Single());
        await Until(() => ledger.ReconHistory.Count == 0);
    }

    // A comma-separated statement whose amounts are written with a decimal comma
    [Fact]
    public void A_comma_separated_statement_reads_its_decimal_comma_amounts_whole()
    {
        // With commas as field separators, the amount 650,00 is left unquoted while -12,50 is
        // quoted; the parser must still read 650 and -12.50 whole and keep the label as the second
        // field.
        var statement = BankReconciliation.ParseCsv("12/09/2026,VIR LOYER LOT C3,650,00\n14/09/2026,FRAIS TENUE,\"-12,50\"");

        Assert.Equal(new[] { 650m, -12.50m }, statement.Select(line => line.Amount));
        Assert.Equal("VIR LOYER LOT C3", statement[0].Label);
    }

    // The year's statements count a sale and a charge of the year, and the result follows
    [AvaloniaFact]
    public async Task The_financial_statements_of_the_year_take_a_new_sale_and_charge()
    {
        var master = await Master();
        var page = Create<FinancialStatementsViewModel>(master);
        while (page.Year > 2026) await page.PreviousYearCommand.Execute();
        await Until(() => !page.IsLoading);
        // The totals are captured before posting, so only the change is checked: 7000 more income
        // and 400 more expense.
        var (income, expense) = (page.TotalIncome, page.TotalExpense);
        await Post(new DateTime(2026, 10, 5), "Vente parking P4", ("41", 7000m, 0), ("70", 0, 7000m));
        await Post(new DateTime(2026, 10, 6), "Publicité", ("61", 400m, 0), ("512", 0, 400m));
        await page.RefreshCommand.Execute();
        Assert.Equal(income + 7000m, page.TotalIncome);
        Assert.Equal(expense + 400m, page.TotalExpense);
        // The net result must be the refreshed income minus the refreshed expense.
        Assert.Equal(page.TotalIncome - page.TotalExpense, page.NetResult);
    }

    // Two quick clicks on the year arrows leave the figures of the year the page names
    [AvaloniaFact]
    public async Task The_financial_statements_keep_the_year_shown_when_the_year_left_answers_late()
    {
        var master = await Master();
        var year = DateTime.Today.Year;
        await Post(new DateTime(year - 1, 12, 5), "Vente box B2", ("41", 3000m, 0), ("70", 0, 3000m));
        await Post(new DateTime(year, 2, 3), "Vente box B3", ("41", 3500m, 0), ("70", 0, 3500m));
        // Holds only the call with two arguments whose second is 31 December of last year, which
        // is the load for last year's range.
        var journal = Held<IJournalAppService>.Over(Service<IJournalAppService>(),
            (method, args) => args is { Length: 2 } && (DateTime?)args[1] == new DateTime(year - 1, 12, 31));
        // The held journal service replaces the registered one for this page only.
        var page = Create<FinancialStatementsViewModel>(journal.Service, master);
        await Until(() => !page.IsLoading);
        var income = page.TotalIncome;

        // Going back starts last year's load, which the proxy holds. Going forward again loads
        // this year, and that load answers at once.
        await page.PreviousYearCommand.Execute();
        await Until(() => journal.IsHolding);
        await page.NextYearCommand.Execute();
        await Until(() => !page.IsLoading);
        // Releasing the held load afterwards must not replace this year's figures: the page must
        // still name this year and show the income read before.
        journal.Release.SetResult();
        await Until(() => journal.Answered);
        await Settle();

        Assert.Equal(year, page.Year);
        Assert.Equal(income, page.TotalIncome);
    }

    // An asset with its schedule, the year's depreciation run (once), and its disposal
    [AvaloniaFact]
    public async Task A_fixed_asset_is_depreciated_once_a_year_and_disposed()
    {
        var master = await Master();
        var editor = Create<AddEditFixedAssetViewModel>();
        editor.Label = "Bungalow de chantier";
        // A cost of 12000 over 4 years gives a four-row schedule, and each year's share is 12000 /
        // 4 = 3000.
        editor.AcquisitionDate = new DateTime(2026, 1, 1);
        editor.Cost = 12000m;
        editor.DurationYears = 4;
        await Until(() => editor.IsLoaded && editor.Schedule.Count == 4);
        await editor.SaveCommand.Execute();
        Assert.False(editor.HasError, editor.EditorError);
        var asset = (await Service<IDepreciationService>().GetAllAsync()).Single(a => a.Label == "Bungalow de chantier");

        var close = Create<FiscalYearCloseViewModel>(master);
        await Until(() => close.Years.Count > 0);
        close.DepreciationYear = 2026;
        await close.GenerateDepreciationCommand.Execute();
        var first = close.DepreciationSummary;
        // A second run for the same year must give a different summary. The schedule's row for
        // that year then shows 3000 posted, not 6000.
        await close.GenerateDepreciationCommand.Execute();
        Assert.NotEqual(first, close.DepreciationSummary);
        var schedule = await Service<IDepreciationService>().GetScheduleAsync(asset.Id);
        Assert.Equal(3000m, schedule.Single(r => r.Year == 2026).PostedAmount);

        var list = Create<FixedAssetsViewModel>(master);
        await Until(() => list.Rows.Any(r => r.Dto.Id == asset.Id));
        // Opening the editor on the saved asset through its context is what makes disposal
        // available.
        var dispose = Create<AddEditFixedAssetViewModel>(new FixedAssetEditorContext(asset));
        await Until(() => dispose.IsLoaded);
        Assert.True(dispose.CanDispose);
        dispose.DisposalDate = new DateTime(2026, 12, 31);
        dispose.DisposalPrice = 10000m;
        await dispose.DisposeCommand.Execute();
        Assert.False(dispose.HasError, dispose.EditorError);
        Assert.True(dispose.IsDisposed);
    }

    // An entry posted twice is flagged as a probable duplicate, and a justified alert leaves the list
    [AvaloniaFact]
    public async Task The_ledger_review_flags_a_duplicate_and_takes_its_justification()
    {
        var master = await Master();
        // Two entries with the same label, the same accounts and the same 1800 amount, one day
        // apart, which the review's Duplicate rule must flag exactly once.
        await Post(new DateTime(2026, 11, 3), "Location grue novembre", ("61", 1800m, 0), ("40", 0, 1800m));
        await Post(new DateTime(2026, 11, 4), "Location grue novembre", ("61", 1800m, 0), ("40", 0, 1800m));
        var review = Create<LedgerReviewViewModel>(master);
        review.From = new DateTime(2026, 11, 1);
        review.To = new DateTime(2026, 11, 30);
        await review.RunCommand.Execute();
        Assert.True(review.HasRun);
        var alert = Assert.Single(review.Alerts, a => a.Dto.RuleKey == "Duplicate");
        // The alert is justified with a comment. It leaves the list, and a fresh run does not
        // bring it back, so the justification is kept.
        await review.BeginJustifyCommand.Execute(alert);
        alert.Comment = "Deux grues distinctes";
        await review.JustifyCommand.Execute(alert);
        Assert.DoesNotContain(review.Alerts, a => a.Dto.RuleKey == "Duplicate");
        await review.RunCommand.Execute();
        Assert.DoesNotContain(review.Alerts, a => a.Dto.RuleKey == "Duplicate");
    }

    // A loan with its live schedule, its disbursement and dues posted, an early repayment, its
    // export and detail; its instalments show as outflows of the cash-flow forecast, with a cautious scenario
    // and the month's narrative
    [AvaloniaFact]
    public async Task A_loan_is_scheduled_disbursed_repaid_early_and_forecast()
    {
        var master = await Master();
        var editor = Create<AddEditLoanViewModel>();
        editor.Label = "Crédit promoteur Résidence Jasmins";
        editor.BankName = "BIAT";
        editor.Principal = 120000m;
        editor.AnnualRatePercent = 6m;
        editor.DurationMonths = 12;
        // Starting two months back puts some instalments in the past, so PostDue has dues to post;
        // the test accepts anywhere from 1 to 3 posted rows.
        editor.StartDate = DateTime.Today.AddMonths(-2);
        await Until(() => editor.IsLoaded && editor.Schedule.Count == 12);
        // Posting the disbursement marks the loan as disbursed, with no editor error.
        await editor.PostDisbursementCommand.Execute();
        Assert.False(editor.HasError, editor.EditorError);
        Assert.True(editor.IsDisbursed);
        var loan = (await Service<ILoanService>().GetAllAsync()).Single(l => l.Label == editor.Label);

        var loans = Create<LoansViewModel>(master);
        await Until(() => loans.Rows.Any(r => r.Dto.Id == loan.Id));
        await loans.PostDueCommand.Execute();
        // HasMessage must be true; ErrorMessage is shown in the failure if it is not.
        Assert.True(loans.HasMessage, loans.ErrorMessage);
        var posted = (await Service<ILoanService>().GetScheduleAsync(loan.Id)).Count(r => r.IsPosted);
        Assert.InRange(posted, 1, 3);

        var repay = Create<RepayLoanEarlyViewModel>(new RepayLoanEarlyContext(await Service<ILoanService>().GetAsync(loan.Id)));
        repay.Amount = 20000m;
        await repay.SaveCommand.Execute();
        Assert.Equal(string.Empty, repay.Error);
        var after = await Service<ILoanService>().GetScheduleAsync(loan.Id);
        // After repaying 20000 early, the principal not yet posted must stay below 120000 - 20000
        // + 1 = 100001.
        Assert.True(after.Where(r => !r.IsPosted).Sum(r => r.Principal) < 120000m - 20000m + 1m);

        // The export catalogue builds the loan-schedule table for the loan, whose id is passed as
        // a string argument. Its row count must match the schedule read back after the repayment.
        var table = await ApplicationServiceProvider.ResolveService<CytaVex.Exports.IExportCatalogue>()
            .BuildAsync("treasury.loan-schedule", CytaVex.Execution.ExecutionArguments.Of(("loan", loan.Id.ToString())));
        Assert.Equal(after.Count, table.Rows.Count());
        var detail = Create<LoanDetailViewModel>(new LoanDetailContext(loan.Id));
        await Until(() => detail.IsLoaded && detail.HasSchedule);
        Assert.Equal(after.Count, detail.Schedule.Count);

        var forecast = Create<CashFlowForecastViewModel>(master);
        // The forecast switches to months, and the loan's first line found in the buckets must be
        // an outflow.
        await Until(() => forecast.IsLoaded && forecast.HasBuckets);
        await forecast.ShowMonthsCommand.Execute();
        await Until(() => forecast.IsLoaded && forecast.IsMonthly && forecast.HasBuckets);
        var line = forecast.Buckets.SelectMany(b => b.Lines).First(l => l.Dto.EntityId == loan.Id);
        Assert.False(line.IsInflow);
        // Setting a 20% cautious scenario reloads the forecast, and IsCautious turns true once the
        // reload is done.
        forecast.CautiousPercent = 20m;
        await Until(() => forecast.IsLoaded && forecast.IsCautious);
        // Without an AI engine the month's narrative is the facts alone.
        await forecast.GenerateNarrativeCommand.Execute();
        Assert.True(forecast.HasNarrative, forecast.ErrorMessage);
        Assert.StartsWith("Résumé de", forecast.NarrativeText);
    }

    // The month's narrative drops an assistant paragraph with an invented figure and keeps one that rounds a fact up:
    // 12,875 millions for 12 874 999,46
    [AvaloniaFact]
    public async Task The_narrative_drops_an_invented_figure_and_keeps_a_collected_amount_rounded_up()
    {
        await Master();
        // Records a cash income of 12 874 999,46 in the month the narrative covers, so the month's
        // facts hold that amount.
        await Service<CytaVex.Cashiers.ICashierAppService>().CreateAsync(new CytaVex.Cashiers.Dtos.CreateCashierDto
        {
            CashierType = CytaVex.Cashiers.CashierType.Cash, TransactionType = CytaVex.Cashiers.TransactionType.Income, Date = new DateTime(2029, 5, 10), Amount = 12_874_999.46m,
        });
        // The narrative service gets an AI client whose test provider answers with the given
        // paragraph, and both the client and the service share one gate.
        var gate = new CytaVex.Ai.AiGate(new CytaVex.Ai.Tests.TestEnvironment());
        Task<CytaVex.Modules.Accounting.Services.MonthlyNarrativeDto> Narrate(string paragraph) => new CytaVex.Modules.Accounting.Services.TreasuryNarrativeService(
            new CytaVex.Ai.AiClient(new CytaVex.Ai.Tests.Provider(paragraph), gate), gate, Service<ITreasuryMonthlyFactsService>()).NarrateAsync(2029, 5);

        // A paragraph whose figure is not among the facts is dropped, and the narrative falls back
        // to the facts alone.
        Assert.True((await Narrate("120 logements ont été livrés en mai 2029.")).IsFactsOnly);
        // 12,875 millions rounds 12 874 999,46 up, so this paragraph is kept and ends the
        // narrative text.
        var rounded = await Narrate("En mai 2029, les encaissements atteignent 12,875 millions de DA.");
        Assert.False(rounded.IsFactsOnly, rounded.Text);
        Assert.EndsWith("12,875 millions de DA.", rounded.Text);
    }

    // The months, picked while the weeks of an edited assumption are still on their way, stay on the forecast
    [AvaloniaFact]
    public async Task The_forecast_keeps_its_months_when_the_weeks_of_an_edited_assumption_answer_late()
    {
        var master = await Master();
        // Holds only the weekly request with a 15% cautious scenario and observed delays applied,
        // which is the request the test waits for once CautiousPercent is set to 15.
        var forecast = Held<ICashFlowForecastAppService>.Over(Service<ICashFlowForecastAppService>(),
            (_, args) => args![0] is CashFlowForecastRequestDto { Horizon: ForecastHorizon.Weeks, CautiousPercent: 15m, ApplyObservedDelays: true });
        var page = Create<CashFlowForecastViewModel>(forecast.Service, master);
        await Until(() => page.IsLoaded && page.HasBuckets);

        page.CautiousPercent = 15m;
        await Until(() => forecast.IsHolding);
        // The switch to months is made while the weekly request is still held. Releasing it
        // afterwards must leave the page monthly, with no weekly bucket.
        await page.ShowMonthsCommand.Execute();
        forecast.Release.SetResult();
        await Until(() => forecast.Answered);
        await Settle();

        Assert.True(page.IsMonthly);
        Assert.All(page.Buckets, bucket => Assert.False(bucket.Dto.IsWeekly));
    }

    // Refusals the loan and transfer jobs rest on: no loan without principal, no repayment above what is owed
    [AvaloniaFact]
    public async Task A_loan_without_principal_and_a_repayment_on_its_start_or_above_what_is_owed_are_refused()
    {
        await Master();
        var loans = Service<ILoanService>();
        // A loan saved with no Principal is refused with LoanNeedsPrincipal.
        var none = await Assert.ThrowsAsync<AppException>(() => loans.SaveAsync(new LoanDto { Label = "Sans capital", DurationMonths = 12, AnnualRatePercent = 5m, StartDate = DateTime.Today }));
        Assert.Equal("LoanNeedsPrincipal", none.Message);
        var loan = await loans.SaveAsync(new LoanDto { Label = "Prêt relais", Principal = 10000m, DurationMonths = 10, AnnualRatePercent = 4m, StartDate = DateTime.Today.AddMonths(-1) });
        var repay = Create<RepayLoanEarlyViewModel>(new RepayLoanEarlyContext(loan));
        repay.Amount = 5000m;
        // A repayment dated on the loan's start date is refused, and the editor shows the
        // localized LoanRepaymentBeforeStart text.
        repay.Date = loan.StartDate;
        await repay.SaveCommand.Execute();
        Assert.Equal(LanguageLocalizer.Instance["LoanRepaymentBeforeStart"], repay.Error);
        // 50000 against a principal of 10000 is more than is owed, so the editor shows
        // LoanRepaymentTooLarge.
        repay.Amount = 50000m;
        repay.Date = DateTime.Today;
        await repay.SaveCommand.Execute();
        Assert.Equal(LanguageLocalizer.Instance["LoanRepaymentTooLarge"], repay.Error);
    }

    // A repayment whose entry the locked period refuses is not kept: the debt stays as it was
    [AvaloniaFact]
    public async Task A_repayment_refused_by_the_locked_period_leaves_the_debt_as_it_was()
    {
        await Master();
        var loans = Service<ILoanService>();
        var companies = Service<ICompanyService>();
        var loan = await loans.SaveAsync(new LoanDto { Label = "Prêt de trésorerie", Principal = 10000m, DurationMonths = 10, AnnualRatePercent = 4m, StartDate = DateTime.Today.AddMonths(-2) });
        var lockedBefore = await companies.GetAccountingLockedUntilAsync();
        // Locking everything up to yesterday puts a repayment dated seven days ago inside the
        // locked period, so RepayEarlyAsync throws. The finally block restores the previous lock
        // even if that assertion fails.
        await companies.SetAccountingLockedUntilAsync(DateTime.Today.AddDays(-1));
        try
        {
            await Assert.ThrowsAsync<InvalidOperationException>(() =>
                loans.RepayEarlyAsync(loan.Id, DateTime.Today.AddDays(-7), 2000m, LoanEarlyRepaymentEffect.ReduceInstalment));
        }
        finally
        {
            await companies.SetAccountingLockedUntilAsync(lockedBefore);
        }

        // EarlyRepaymentsTotal is still 0, so the refused repayment was not kept on the loan.
        Assert.Equal(0m, (await loans.GetAsync(loan.Id)).EarlyRepaymentsTotal);
    }

    // The panels and pages of these jobs open through the program's view registry
    [AvaloniaFact]
    public async Task The_ledger_and_treasury_panels_open_through_the_program_view_registry()
    {
        var master = await Master();
        var ledger = Create<LedgerViewModel>(master);
        // Some view models are first put in a fuller state, with reconciliation open, buckets
        // expanded and the detail loaded, so their views bind more of their content.
        ledger.IsReconciliationOpen = true;
        var forecast = Create<CashFlowForecastViewModel>(master);
        await Until(() => forecast.IsLoaded);
        foreach (var bucket in forecast.Buckets) bucket.IsExpanded = true;
        var loan = await Service<ILoanService>().SaveAsync(new LoanDto { Label = "Prêt matériel", Principal = 30000m, DurationMonths = 24, AnnualRatePercent = 5m, StartDate = DateTime.Today });
        var detail = Create<LoanDetailViewModel>(new LoanDetailContext(loan.Id));
        await Until(() => detail.IsLoaded);
        object[] viewModels =
        [
            ledger, forecast,
            Create<LetteringViewModel>(),
            Create<AddAccountViewModel>(),
            Create<NewTransferViewModel>(),
            Create<AddEditBankAccountViewModel>(new BankAccountEditorContext(null)),
            Create<AddEditLoanViewModel>(),
            Create<RepayLoanEarlyViewModel>(new RepayLoanEarlyContext(loan)),
            detail,
        ];
        foreach (var viewModel in viewModels)
        {
            // The registry's TryCreateViewFor must yield a Control for each view model's type.
            var view = Assert.IsAssignableFrom<Avalonia.Controls.Control>(CytaVex.Apps.Startup.AppBootstrapper.Views.TryCreateViewFor(viewModel.GetType()));
            view.DataContext = viewModel;
            // Each view is shown in a 1200 by 800 window, and the UI thread's jobs run once so
            // layout can take place.
            var window = new Avalonia.Controls.Window { Content = view, Width = 1200, Height = 800 };
            window.Show();
            Dispatcher.UIThread.RunJobs();
            // IsMeasureValid shows that the view was measured with its data bound; the type name
            // labels a failure.
            Assert.True(view.IsMeasureValid, viewModel.GetType().Name);
            window.Close();
        }
    }
    /// <summary>A service that answers as the real one, except the calls <c>holds</c> picks, which wait until released: a slow server.</summary>
    public class Held<T> : System.Reflection.DispatchProxy where T : class
    {
        /// <summary>
        /// The wrapped real service and the predicate that picks which calls to hold; Over sets
        /// both right after the proxy is created.
        /// </summary>
        private T _real = null!;
        private Func<System.Reflection.MethodInfo, object?[]?, bool> _holds = null!;

        public static Held<T> Over(T real, Func<System.Reflection.MethodInfo, object?[]?, bool> holds)
        {
            // DispatchProxy.Create builds a generated T that derives from Held<T>; the cast
            // through object turns it back into Held<T> so its fields can be set.
            var held = (Held<T>)(object)Create<T, Held<T>>();
            held._real = real;
            held._holds = holds;
            return held;
        }

        /// <summary>
        /// The proxy itself is the T implementation handed to view models or to Create.
        /// </summary>
        public T Service => (T)(object)this;
        /// <summary>
        /// Completed by the test to let held calls go on. Once it is complete, any later held call
        /// also passes straight through after its wait.
        /// </summary>
        public TaskCompletionSource Release { get; } = new();
        /// <summary>
        /// IsHolding turns true as soon as a held call arrives, and Answered only after the real
        /// service has answered a held call; neither is ever reset.
        /// </summary>
        public bool IsHolding { get; private set; }
        public bool Answered { get; private set; }

        protected override object? Invoke(System.Reflection.MethodInfo? method, object?[]? args)
        {
            // Calls that are not picked go straight to the real service, and its own return value
            // is passed back.
            if (!_holds(method!, args)) return method!.Invoke(_real, args);
            IsHolding = true;
            // A held method must return Task<TResult>. The result type is taken from the return
            // type's first generic argument, and Later is bound to it by reflection, so the proxy
            // returns a task of exactly the type the caller awaits.
            return typeof(Held<T>).GetMethod(nameof(Later), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!
                .MakeGenericMethod(method!.ReturnType.GetGenericArguments()[0]).Invoke(this, [method, args]);
        }

        private async Task<TResult> Later<TResult>(System.Reflection.MethodInfo method, object?[]? args)
        {
            // Waits for the test's release before calling the real service at all, so the real
            // call starts late, as with a slow server.
            await Release.Task;
            var result = await (Task<TResult>)method.Invoke(_real, args)!;
            // Answered is set once the real answer is in. The caller's own continuation runs only
            // after this method returns, which is why the tests Settle after seeing Answered.
            Answered = true;
            return result;
        }
    }
}
