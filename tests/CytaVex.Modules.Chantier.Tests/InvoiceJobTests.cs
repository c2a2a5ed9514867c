/*
 * Headless Avalonia tests drive the accounting module's invoice view models and app services end
 * to end, each resolved through ApplicationServiceProvider. Every test signs in first, then
 * creates its own client, supplier or project with a random suffix so that rows from earlier runs
 * never match its lookups. Until is the shared waiting primitive: it pumps the UI dispatcher
 * between polls. Panel and Confirming build on it to catch the sliding panel or confirmation
 * dialog a command opens. Shows renders a view model through its registered view to prove the view
 * lays out.
 */
using System.Reactive.Linq;
using System.Reflection;
using System.Reactive.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using CytaVex.Accounting;
using CytaVex.Ai;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.Startup;
using CytaVex.Apps.Tests;
using CytaVex.Carriers;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Domain;
using CytaVex.Modules.Accounting.ViewModels;
using CytaVex.Projects;
using CytaVex.Projects.Dtos;
using CytaVex.Purchases;
using CytaVex.Suppliers;
using CytaVex.Suppliers.Dtos;

namespace CytaVex.Modules.Chantier.Tests;

/// <summary>The invoice jobs of the accounting module.</summary>
public class InvoiceJobTests
{
    /// <summary>
    /// Resolves through the provider's per-call path, so each call asks the provider again rather
    /// than reusing a field.
    /// </summary>
    private static T Service<T>() => ApplicationServiceProvider.CreatePerCallService<T>();

    /// <summary>
    /// The extra arguments go to CreateInstance with the type, as the editor context and the held
    /// service do in the tests below; the result is cast to T.
    /// </summary>
    private static T Create<T>(params object[] args) => (T)ApplicationServiceProvider.CreateInstance(typeof(T), args);

    /// <summary>
    /// Polls at most 400 times with 25 ms between tries, about ten seconds plus job time. The
    /// condition is checked once more after the loop, so a condition that turns true during the
    /// last delay still passes, and one that never does fails the test there.
    /// </summary>
    private static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 400 && !done(); i++)
        {
            // Runs queued UI-thread jobs before each wait, so work the view models post to the
            // dispatcher moves on between checks.
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
        Assert.True(done());
    }

    /// <summary>Runs <paramref name="start"/> and hands over the sliding panel it opens, with the run itself.</summary>
    private static async Task<(object Panel, Task Opening)> Panel(Func<Task> start)
    {
        object shown = null;
        // The handler writes into a local, so it keeps only the view model of the last panel
        // opened while subscribed.
        EventHandler<SlidingContent> seen = (_, content) => shown = content.ContentVm;
        // Subscribes before start runs, so a panel opened synchronously inside start is not
        // missed.
        SlidingContentService.Instance.OpenSlidingContentEvent += seen;
        try
        {
            // Left running and handed back: for the panels below this task finishes only once the
            // panel is closed, so the tests await it after closing.
            var opening = start();
            // Stops waiting when a panel appears or the run ends; if the run ends without opening
            // one, the panel comes back null.
            await Until(() => shown is not null || opening.IsCompleted);
            return (shown, opening);
        }
        finally
        {
            // The event lives on the shared SlidingContentService.Instance, so the handler is
            // removed even when waiting fails, or later panels would still write into this
            // closure.
            SlidingContentService.Instance.OpenSlidingContentEvent -= seen;
        }
    }

    /// <summary>
    /// Runs <paramref name="start"/> under a desktop main window, confirming the dialog it opens. The
    /// headless application refuses a lifetime once started, so its field is set.
    /// </summary>
    private static async Task Confirming(Func<Task> start)
    {
        var lifetime = typeof(Avalonia.Application).GetField("_applicationLifetime", BindingFlags.NonPublic | BindingFlags.Instance)!;
        var app = Avalonia.Application.Current!;
        var main = new Window();
        main.Show();
        // Gives the application a desktop lifetime whose MainWindow is a shown window for the
        // duration of the run.
        lifetime.SetValue(app, new ClassicDesktopStyleApplicationLifetime { MainWindow = main });
        ConfirmationWindow dialog = null;
        // A class handler on WindowOpenedEvent catches any ConfirmationWindow opened, whoever
        // creates it; disposing the handle at method end removes it.
        using var opened = Window.WindowOpenedEvent.AddClassHandler<ConfirmationWindow>((window, _) => dialog = window);
        try
        {
            var run = start();
            await Until(() => dialog is not null || run.IsCompleted);
            // If the run finished without asking for confirmation, nothing is confirmed and the
            // run is simply awaited.
            if (dialog is not null)
                await ((ConfirmationViewModel)dialog.DataContext).ConfirmCommand.Execute();
            // Awaited after the confirmation so exceptions from the command reach the test.
            await run;
        }
        finally
        {
            // Resetting the field and closing the main window leaves the next test without this
            // desktop lifetime.
            lifetime.SetValue(app, null);
            main.Close();
        }
    }

    private static async Task<Guid> ClientAsync()
    {
        // Six hex characters of a new Guid, for example "3f9a1c", give the last name "Benali
        // 3f9a1c" and, from its first four, the phone "05503f9a".
        var tag = Guid.NewGuid().ToString("N")[..6];
        return (await Service<IClientAppService>().CreateAsync(new CreateClientDto
        {
            FirstName = "Samir", LastName = "Benali " + tag, Phone = "0550" + tag[..4], Email = "", Address = "", BirthPlace = ""
        })).Id;
    }

    /// <summary>
    /// The company name takes a random six-character suffix so that each run's supplier is
    /// distinct; the other text fields are set to empty strings.
    /// </summary>
    private static async Task<GetSupplierDto> SupplierAsync() => await Service<ISupplierAppService>().CreateAsync(new Supplier
    {
        CompanyName = "Menuiserie " + Guid.NewGuid().ToString("N")[..6],
        Email = "", Phone = "", Website = "", CompanyAddress = "", CompanyCity = "", TagIds = "",
    });

    /// <summary>
    /// Looks up the view registered for the view model's type and requires it to be a Control. It
    /// hosts the view in a 1200×800 window and runs dispatcher jobs so layout happens. It then
    /// checks that measuring is valid, using the type name as the failure message.
    /// </summary>
    private static void Shows(object viewModel)
    {
        var view = Assert.IsAssignableFrom<Control>(AppBootstrapper.Views.TryCreateViewFor(viewModel.GetType()));
        view.DataContext = viewModel;
        var window = new Window { Content = view, Width = 1200, Height = 800 };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        Assert.True(view.IsMeasureValid, viewModel.GetType().Name);
        window.Close();
    }

    // The invoices are dated in years of their own ahead of today: other tests lock or close past periods.

    // A sale drafted in the editor lists in its year with its totals, is issued, opened on its sheet with its entry, printed, then cancelled by a credit note
    [AvaloniaFact]
    public async Task A_sale_is_drafted_issued_listed_in_its_year_printed_and_credited()
    {
        await SignedIn.MasterAsync();
        var clientId = await ClientAsync();

        // The second context argument is false here for a sale; the supplier-document handover
        // further down passes true for a purchase.
        var editor = Create<AddEditInvoiceViewModel>(new InvoiceEditorContext(null, false));
        // Clients and line accounts load asynchronously, and the newly created client must be
        // among them before it can be picked.
        await Until(() => editor.Clients.Any(c => c.Id == clientId) && editor.LineAccounts.Count > 0);
        Shows(editor);
        editor.EditClient = editor.Clients.Single(c => c.Id == clientId);
        editor.EditDate = new DateTime(2031, 5, 10);
        editor.Lines[0].Description = "Appartement B12 — acompte";
        editor.Lines[0].UnitPrice = 1000m;
        editor.Lines[0].VatRate = 19;
        // With the line's default quantity the total is 1000 plus 19% of 1000, that is 1000 + 190
        // = 1190.
        Assert.Equal(Money.Exact(1190m), editor.DraftTotalText);
        await editor.SaveCommand.Execute();
        Assert.Equal(InvoiceStatus.Draft, editor.Saved!.Status);

        var list = Create<InvoicesViewModel>();
        await Until(() => list.IsLoaded);
        // Switching the year reloads the list, so the wait checks both IsLoaded and that the saved
        // draft is listed.
        list.Year = 2031;
        await Until(() => list.IsLoaded && list.Invoices.Any(r => r.Dto.Id == editor.Saved.Id));
        Shows(list);
        // The draft is listed but adds nothing to the year's total until it is issued.
        Assert.Equal(0m, list.YearTotal);

        // Issuing asks for confirmation, which Confirming accepts.
        await Confirming(() => list.IssueCommand.Execute(list.Invoices.Single()).ToTask());
        var row = list.Invoices.Single();
        Assert.True(row.IsIssued);
        Assert.False(string.IsNullOrEmpty(row.Dto.Number));
        // Issued and unpaid: total 1190, tax 190 (19% of 1000), and all 1190 still outstanding.
        Assert.Equal(1190m, list.YearTotal);
        Assert.Equal(190m, list.YearTax);
        Assert.Equal(1190m, list.YearOutstanding);

        // The overview opens in a sliding panel; opening completes only after CloseCommand at the
        // end of the test.
        var (panel, opening) = await Panel(() => list.OpenCommand.Execute(row).ToTask());
        var sheet = Assert.IsType<InvoiceOverviewViewModel>(panel);
        await Until(() => sheet.IsLoaded && sheet.HasEntries);
        Assert.Equal(Money.Exact(1190m), Assert.Single(sheet.Entries).TotalText);
        Assert.Single(sheet.Lines);
        Assert.True(sheet.CanCredit);
        // The seeded company has no trade register nor NIF: the warning names them in words.
        Assert.Contains(LanguageLocalizer.Instance["RegistreCommerce"], sheet.MissingMentionsText);
        // No raw localization key beginning with "company." may remain in the warning text.
        Assert.DoesNotContain("company.", sheet.MissingMentionsText);
        Shows(sheet);
        // The sheet is rendered again after opening its entry, so both states are shown to lay
        // out.
        await sheet.OpenEntryCommand.Execute();
        Shows(sheet);

        // One second of slack before printing, so a file written by this print passes the
        // write-time check.
        var printedSince = DateTime.UtcNow.AddSeconds(-1);
        await sheet.LeadCommand.Execute();
        // The Create option makes the Documents special folder exist before the path under it is
        // built.
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create), "CytaVexDocuments", "Documents");
        Assert.Contains(Directory.GetFiles(folder, "facture-*"), file => File.GetLastWriteTimeUtc(file) >= printedSince);

        // Crediting also goes through a confirmation dialog; the sheet then reloads with its
        // credit note.
        await Confirming(() => sheet.CreditCommand.Execute().ToTask());
        await Until(() => sheet.IsLoaded && sheet.HasCreditNote);
        Assert.Equal(InvoiceStatus.Credited, sheet.Invoice.Status);
        // Two entries after crediting: the invoice's own and the credit note's.
        Assert.Equal(2, sheet.Entries.Count);
        // The credit note carries the invoice total negated, 1190 becoming -1190.
        Assert.Equal(-1190m, (await Service<IInvoiceAppService>().GetAsync(sheet.Invoice.CreditNoteId!.Value)).TotalInclTax);

        // Closing the panel is what lets the opening task finish.
        await sheet.CloseCommand.Execute();
        await opening;
    }

    // An unpaid sale credited from its row's menu leaves nothing due on its row nor on its
    // credit note's, and the year's outstanding falls by its total once
    [AvaloniaFact]
    public async Task A_credited_unpaid_sale_leaves_nothing_due_on_its_rows_and_in_the_year()
    {
        await SignedIn.MasterAsync();
        var invoices = Service<IInvoiceAppService>();
        // Issued straight through the service, dated today rather than in a future year.
        var sale = await invoices.IssueAsync((await invoices.SaveDraftAsync(new SaveInvoiceDto
        {
            Direction = InvoiceDirection.Sale, ClientId = await ClientAsync(), Date = DateTime.Today,
            Lines = [new InvoiceLineDto { Description = "Appartement C4 — acompte", Quantity = 1, UnitPrice = 1000m, VatRate = 19 }]
        })).Id);

        // Dated today as its credit note will be, so both fall in the list's year.
        var list = Create<InvoicesViewModel>();
        await Until(() => list.IsLoaded);
        // Searching by the client's name, which carries a unique tag, narrows the list to this
        // client's invoices.
        list.SearchText = sale.ClientName;
        await Until(() => list.IsLoaded && list.Invoices.Count == 1 && list.Invoices[0].Dto.Id == sale.Id);
        // Baseline taken before crediting, so the check below does not depend on other tests'
        // invoices.
        var before = list.YearOutstanding;

        await Confirming(() => list.CreditCommand.Execute(list.Invoices[0]).ToTask());
        // Two rows after crediting: the sale and its credit note for the same client.
        await Until(() => list.IsLoaded && list.Invoices.Count == 2);
        Assert.All(list.Invoices, row => Assert.Equal(Money.Exact(0m), row.OutstandingText));
        // The year's outstanding drops by 1190 exactly once, not once per row.
        Assert.Equal(before - 1190m, list.YearOutstanding);
    }

    // The purchases tab, picked while the sales asked for just before are still on their way, lists purchases only
    [AvaloniaFact]
    public async Task The_purchases_tab_lists_no_sale_when_the_sales_asked_for_before_answer_late()
    {
        await SignedIn.MasterAsync();
        var invoices = Service<IInvoiceAppService>();
        var sale = await invoices.SaveDraftAsync(new SaveInvoiceDto
        {
            Direction = InvoiceDirection.Sale, ClientId = await ClientAsync(), Date = DateTime.Today,
            Lines = [new InvoiceLineDto { Description = "Parking P7", Quantity = 1, UnitPrice = 800m, VatRate = 19 }]
        });
        var hold = false;
        // Wraps the service so that GetPagedAsync is held only while hold is true; IsHolding and
        // Release control the held call.
        var held = LedgerTreasuryJobTests.Held<IInvoiceAppService>.Over(invoices,
            (method, args) => hold && method.Name == nameof(IInvoiceAppService.GetPagedAsync));
        // The list is built over the wrapped service, so its queries pass through the hold.
        var list = Create<InvoicesViewModel>(held.Service);
        await Until(() => list.IsLoaded && list.Invoices.Any(row => row.Dto.Id == sale.Id));

        hold = true;
        // This refresh asks for sales and stays held, giving a late answer.
        var refresh = list.RefreshCommand.Execute().ToTask();
        await Until(() => held.IsHolding);
        // Clearing the flag before switching tabs lets the purchases query answer at once.
        hold = false;
        list.SelectedDirection = "purchases";
        await Until(() => list.IsLoaded && list.ShowPurchases);
        // The held sales answer arrives only after purchases are shown; the assertion checks that
        // it did not replace the purchases rows.
        held.Release.SetResult();
        await refresh;

        Assert.DoesNotContain(list.Invoices, row => row.Dto.Direction == InvoiceDirection.Sale);
    }

    // A supplier's invoice billed from a validated situation is issued through the
    // reconciliation, shows its situations and is settled on its due; Purchases opens the editor
    // for an order's invoice
    [AvaloniaFact]
    public async Task A_purchase_billed_from_its_order_is_issued_and_settled_on_its_due()
    {
        await SignedIn.MasterAsync();
        var supplier = await SupplierAsync();
        var project = await Service<IProjectAppService>().CreateAsync(new CreateProjectDto { Name = "Résidence " + Guid.NewGuid().ToString("N")[..6], Blocs = [] });
        var orders = Service<IPurchaseOrderAppService>();
        // The order for 10 windows at 500 with 19% VAT is saved as a draft and then sent.
        var order = await orders.SendAsync((await orders.SaveDraftAsync(new CreatePurchaseOrderDto
        {
            SupplierId = supplier.Id, Carrier = new CarrierRef("promotion", project.Id), Subject = "Menuiseries",
            Lines = [new PurchaseOrderLineDto { Designation = "Fenêtres", Quantity = 10, UnitPrice = 500m, VatRate = 19 }],
        })).Id);

        // Purchases hands the order's invoice to the accounting editor, supplier and order set.
        var (panel, opening) = await Panel(() => Service<IInvoiceUiHost>().OpenPurchaseInvoiceEditorAsync(order.Id, supplier.Id));
        var editor = Assert.IsType<AddEditInvoiceViewModel>(panel);
        await Until(() => editor.EditPurchaseOrder?.Id == order.Id && editor.HasPanel);
        Assert.Equal(supplier.Id, editor.EditSupplier.Id);
        Shows(editor);
        await editor.CancelCommand.Execute();
        // The opening task yields a bool, and it is false once the editor is cancelled.
        Assert.False(await (Task<bool>)opening);

        var work = Service<IWorkSituationAppService>();
        // A situation at 40% cumulative is validated before an invoice can be generated from the
        // order's situations.
        var situation = await work.SaveDraftAsync(new SaveWorkSituationDto { PurchaseOrderId = order.Id, Date = DateTime.Today, CumulativePercent = 40m });
        await work.ValidateAsync(situation.Id);
        var invoiceId = await Service<IInvoiceReconciliationAppService>().GenerateInvoiceFromSituationsAsync(order.Id);

        var list = Create<InvoicesViewModel>();
        await Until(() => list.IsLoaded);
        list.SelectedDirection = "purchases";
        await Until(() => list.IsLoaded && list.ShowPurchases && list.Invoices.Any(r => r.Dto.Id == invoiceId));
        await Confirming(() => list.IssueCommand.Execute(list.Invoices.Single(r => r.Dto.Id == invoiceId)).ToTask());
        var row = list.Invoices.Single(r => r.Dto.Id == invoiceId);
        // EditorError serves as the failure message, so a refused issue shows its reason.
        Assert.True(row.IsIssued, list.EditorError);
        Assert.True(row.CanSettle);

        var (situations, showing) = await Panel(() => list.SituationsCommand.Execute(row).ToTask());
        var reconciled = Assert.IsType<InvoiceSituationsViewModel>(situations);
        await Until(() => reconciled.Situations.Count == 1);
        Shows(reconciled);
        await reconciled.CloseCommand.Execute();
        await showing;

        // Settling opens a panel that is closed through the service directly and then awaited.
        var (due, paying) = await Panel(() => list.SettleCommand.Execute(row).ToTask());
        Assert.NotNull(due);
        SlidingContentService.Instance.CloseSlidingContent(due);
        await paying;
    }

    // The AI import opens a purchase draft, but reading the supplier's invoice stops at the
    // licence gate: nothing is picked, a handed-over document is not read, the reader refuses
    [AvaloniaFact]
    public async Task Reading_a_supplier_invoice_into_a_draft_stops_at_the_licence_gate()
    {
        await SignedIn.MasterAsync();
        var list = Create<InvoicesViewModel>();
        await Until(() => list.IsLoaded);
        // The AI import opens the editor in purchase mode as a sliding panel.
        var (panel, opening) = await Panel(() => list.AiImportCommand.Execute().ToTask());
        var editor = Assert.IsType<AddEditInvoiceViewModel>(panel);
        await Until(() => editor.LineAccounts.Count > 0);
        Assert.True(editor.IsPurchase);
        Assert.False(editor.CanReadDocument);
        Assert.False(editor.Intake.IsReading);
        await editor.CancelCommand.Execute();
        await opening;

        var pdf = "%PDF-1.4 facture F-88 Menuiserie Atlas total 1190"u8.ToArray();
        // A handover given at construction with a document; the assertions that follow show the
        // document is not taken in and the single line stays empty.
        var handed = Create<AddEditInvoiceViewModel>(new InvoiceEditorContext(null, true,
            Document: new SupplierDocumentHandover("facture-atlas.pdf", pdf, "application/pdf")));
        await Until(() => handed.LineAccounts.Count > 0);
        Assert.False(handed.Intake.HasDocument);
        Assert.Null(handed.Intake.FileName);
        Assert.Equal(string.Empty, Assert.Single(handed.Lines).Description);

        // Reading the same bytes through the extractor itself returns a rejected result.
        var reading = await Service<IPurchaseDocumentExtractor>().ReadAsync(pdf, "application/pdf", "facture-atlas.pdf");
        Assert.True(reading.IsRejected);
    }

    // The editor and the list refuse what the invoice rules refuse: no party, no line, an edit of an issued invoice
    [AvaloniaFact]
    public async Task The_editor_refuses_a_draft_without_party_or_lines_and_an_issued_invoice_is_not_edited()
    {
        await SignedIn.MasterAsync();
        var clientId = await ClientAsync();
        var editor = Create<AddEditInvoiceViewModel>(new InvoiceEditorContext(null, false));
        await Until(() => editor.Clients.Any(c => c.Id == clientId));
        // A price but no client: the editor reports the missing client first.
        editor.Lines[0].UnitPrice = 300m;
        await editor.SaveCommand.Execute();
        Assert.Equal(LanguageLocalizer.Instance["ClientRequired"], editor.EditorError);

        editor.EditClient = editor.Clients.Single(c => c.Id == clientId);
        // Clearing the price leaves no usable line, so the lines error is shown and nothing is
        // saved.
        editor.Lines[0].UnitPrice = null;
        await editor.SaveCommand.Execute();
        Assert.Equal(LanguageLocalizer.Instance["InvoiceLinesRequired"], editor.EditorError);
        Assert.Null(editor.Saved);

        editor.Lines[0].Description = "Frais de dossier";
        editor.Lines[0].UnitPrice = 300m;
        editor.EditDate = new DateTime(2032, 3, 1);
        await editor.SaveCommand.Execute();
        // Issued through the service, with no confirmation dialog.
        await Service<IInvoiceAppService>().IssueAsync(editor.Saved!.Id);

        var list = Create<InvoicesViewModel>();
        await Until(() => list.IsLoaded);
        list.Year = 2032;
        await Until(() => list.IsLoaded && list.Invoices.Any(r => r.Dto.Id == editor.Saved.Id));
        // Trying to edit the issued row sets the list's error instead of opening an editor.
        await list.EditCommand.Execute(list.Invoices.Single(r => r.Dto.Id == editor.Saved.Id));
        Assert.Equal(LanguageLocalizer.Instance["InvoiceIssuedNotEditable"], list.EditorError);
    }

    // Issuing, crediting, saving and deleting each refuse the invoice in the wrong state
    [AvaloniaFact]
    public async Task An_invoice_is_issued_once_credited_once_and_never_changed_after_issue()
    {
        await SignedIn.MasterAsync();
        var invoices = Service<IInvoiceAppService>();
        var clientId = await ClientAsync();
        // A zero-priced line is enough to save a draft but not to issue it.
        var input = new SaveInvoiceDto
        {
            Direction = InvoiceDirection.Sale, ClientId = clientId, Date = new DateTime(2033, 6, 1),
            Lines = [new InvoiceLineDto { Description = "Remise gracieuse", Quantity = 1, UnitPrice = 0m, VatRate = 19 }]
        };
        Assert.Equal("An invoice needs at least one line.",
            (await Assert.ThrowsAsync<AppException>(() => invoices.SaveDraftAsync(new SaveInvoiceDto { Direction = InvoiceDirection.Sale, ClientId = clientId }))).Message);
        var draft = await invoices.SaveDraftAsync(input);
        Assert.Equal("An invoice needs a positive total.", (await Assert.ThrowsAsync<AppException>(() => invoices.IssueAsync(draft.Id))).Message);
        Assert.Equal("A draft is deleted, not credited.", (await Assert.ThrowsAsync<AppException>(() => invoices.CreditAsync(draft.Id))).Message);

        // Carrying Id and RowVersion makes the next save update the same draft instead of creating
        // another.
        input.Id = draft.Id;
        input.RowVersion = draft.RowVersion;
        input.Lines[0].UnitPrice = 400m;
        var issued = await invoices.IssueAsync((await invoices.SaveDraftAsync(input)).Id);
        Assert.Equal("This invoice has already been issued.", (await Assert.ThrowsAsync<AppException>(() => invoices.IssueAsync(issued.Id))).Message);
        // With the issued invoice's RowVersion the save reaches the issued-state rule and is
        // refused with that message.
        input.RowVersion = issued.RowVersion;
        Assert.Equal("An issued invoice cannot be changed. Use a credit note.", (await Assert.ThrowsAsync<AppException>(() => invoices.SaveDraftAsync(input))).Message);
        await Assert.ThrowsAsync<AppException>(() => invoices.DeleteDraftAsync(issued.Id));

        // The first credit succeeds; the second is refused because the invoice is already
        // credited.
        await invoices.CreditAsync(issued.Id);
        Assert.Equal("This invoice has already been credited.", (await Assert.ThrowsAsync<AppException>(() => invoices.CreditAsync(issued.Id))).Message);
    }
}
