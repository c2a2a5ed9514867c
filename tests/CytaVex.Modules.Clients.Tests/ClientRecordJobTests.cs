/*
 * Drives the client record's jobs end to end through its view models and the application services
 * from ApplicationServiceProvider; every test awaits MasterAsync first and then seeds its own data
 * with per-call services. The private helpers build a plain client, or a client holding a booked
 * parking with one paid and one pending schedule. They also open that client's record with its
 * tabs loaded. PdfOfAsync, WithMainWindowAsync and ConfirmDialogAsync are internal so the screen
 * tests can reuse them. They catch the PDF a print wrote and confirm a dialog owned by a window.
 * The tests then check tab contents, totals, refusals and files on disk.
 */
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using CytaVex.Accounting;
using CytaVex.Apps.Module.Clients.Models;
using CytaVex.Apps.Module.Clients.ViewModels;
using CytaVex.Apps.Module.Clients.Views;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Cashiers;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Enums;
using CytaVex.Legal;
using CytaVex.Modules.Cashier.ViewModels;
using CytaVex.Print.Documents;
using CytaVex.Projects;
using CytaVex.Projects.Dtos;
using CytaVex.Projects.Parkings;
using CytaVex.Projects.Parkings.Dtos;
using static CytaVex.Modules.Clients.Tests.ClientJobTests;

namespace CytaVex.Modules.Clients.Tests;

/// <summary>The client record's jobs, through its view models, behind the login.</summary>
public class ClientRecordJobTests
{
    /// <summary>
    /// Resolves T through CreatePerCallService on every call; this class keeps no service of its
    /// own.
    /// </summary>
    private static T Service<T>() => ApplicationServiceProvider.CreatePerCallService<T>();

    /// <summary>Runs a print and returns the PDF it wrote to the documents folder (name starting with the prefix).</summary>
    internal static async Task<string> PdfOfAsync(string prefix, Func<Task> print)
    {
        // The target is CytaVexDocuments/Documents under the user's documents folder.
        // SpecialFolderOption.Create makes GetFolderPath create the documents folder if it is
        // missing.
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create), "CytaVexDocuments", "Documents");
        // The cutoff is taken before the print runs and set two seconds back. A file counts only
        // if its write time is at or after it, so an older PDF with the same prefix is ignored.
        // For example, a print started at time t accepts files written from t minus 2 s onward.
        var since = DateTime.UtcNow.AddSeconds(-2);
        await print();
        // If the folder does not exist, pdf stays null and the assert below fails with the prefix
        // in its message. When several recent files match, only the first one enumerated is
        // checked.
        var pdf = Directory.Exists(folder)
            ? Directory.EnumerateFiles(folder, prefix + "*.pdf").FirstOrDefault(f => File.GetLastWriteTimeUtc(f) >= since)
            : null;
        Assert.True(pdf is not null, "no PDF " + prefix + "* written");
        // The file's first four bytes must be the ASCII "%PDF" header, so an empty or non-PDF file
        // with a matching name fails here.
        Assert.Equal("%PDF"u8.ToArray(), File.ReadAllBytes(pdf).Take(4).ToArray());
        return pdf;
    }

    /// <summary>Runs a dialog flow over a window of its own, which owns the dialogs.</summary>
    internal static async Task WithMainWindowAsync(Func<Window, Task> flow)
    {
        // The window is shown so the flow's dialogs have an owner to open over. The finally block
        // closes it even when the flow throws.
        var main = new Window();
        main.Show();
        try { await flow(main); }
        finally { main.Close(); }
    }

    /// <summary>Confirms the confirmation dialog the running command opened over the main window.</summary>
    internal static async Task ConfirmDialogAsync(Window main)
    {
        ConfirmationWindow dialog = null;
        // Polls at most 100 times with 50 ms pauses, about five seconds in all. Each round runs
        // the pending dispatcher jobs so the command can create and show its dialog before
        // OwnedWindows is read.
        for (var wait = 0; wait < 100 && dialog is null; wait++)
        {
            Dispatcher.UIThread.RunJobs();
            dialog = main.OwnedWindows.OfType<ConfirmationWindow>().FirstOrDefault();
            if (dialog is null) await Task.Delay(50);
        }
        Assert.NotNull(dialog);
        // Confirms through the dialog's view model command rather than a click. The cast throws if
        // DataContext is of another type.
        await ((ConfirmationViewModel)dialog.DataContext!).ConfirmCommand.Execute();
    }

    private static async Task<GetClientDto> NewClientAsync(string lastName)
    {
        // The phone gets a random six-digit suffix from 100000 to 999999, so clients created by
        // different tests differ in phone.
        var created = await Service<IClientAppService>().CreateAsync(new CreateClientDto
        {
            FirstName = "Lina", LastName = lastName, Phone = "0551" + Random.Shared.Next(100000, 999999), Address = "3 rue des Oliviers",
        });
        // Re-reads the client by id, so callers get the GetClientDto form rather than the creation
        // result.
        return await Service<IClientAppService>().GetClientByIdAsync(created.Id);
    }

    /// <summary>A client who booked a parking space at 9 000: 3 000 paid, 6 000 still due in a month.</summary>
    private static async Task<(GetClientDto Client, GetParkingDto Parking)> ParkingOwnerAsync(string lastName)
    {
        var client = await NewClientAsync(lastName);
        // Six hex characters of a new Guid keep this run's project, certificate and parking names
        // apart from earlier ones.
        var tag = Guid.NewGuid().ToString("N")[..6];
        var project = await Service<IProjectAppService>().CreateAsync(new CreateProjectDto { Name = "Résidence " + tag, Blocs = [] });
        // The certificate was obtained a month ago and runs a year ahead, so it is in force on the
        // day the test runs.
        await Service<IFgcmpiService>().SaveCertificateAsync(new SaveFgcmpiCertificateDto
        {
            ProjectId = project.Id, Number = "FG-" + tag, ObtainedAt = DateTime.Today.AddMonths(-1), ValidUntil = DateTime.Today.AddYears(1),
        });
        var parkings = Service<IParkingAppService>();
        var parking = await parkings.CreateAsync(new CreateParkingDto { Name = "P-" + tag, ProjectId = project.Id, TotalPrice = 9000m });
        // The parking is booked for the client, paid in cash, before any schedule is added.
        await parkings.UpdateParkingStatusAsync(parking.Id, client.Id, PaymentType.Cash, Status.Booked);
        // First schedule: 3 000 paid ten days ago.
        await parkings.CreateScheduleParkingAsync(new ScheduleParkingDto
        {
            ClientId = client.Id, ParkingId = parking.Id, PaymentDate = DateTime.Today.AddDays(-10), Amount = 3000m,
            PaymentStatus = PaymentStatus.Paid, PaymentType = PaymentType.Cash, IsLatestSchedule = true,
        }, project.Id);
        // Second schedule: 6 000 pending, due in a month. With the paid 3 000 this adds up to the
        // parking's 9 000 price.
        await parkings.CreateScheduleParkingAsync(new ScheduleParkingDto
        {
            ClientId = client.Id, ParkingId = parking.Id, PaymentDate = DateTime.Today.AddMonths(1), PendingPaymentDate = DateTime.Today.AddMonths(1),
            PendingAmount = 6000m, PaymentStatus = PaymentStatus.Pending, PaymentType = PaymentType.Cash, IsLatestSchedule = true,
        }, project.Id);
        // Re-reads the parking so the returned dto carries the booking made above.
        return (client, await parkings.GetParkingByIdAsync(parking.Id));
    }

    private static async Task<ClientOverviewViewModel> RecordAsync(GetClientDto client)
    {
        // The overview is built from a fresh read of the client. Loaded and then TabsLoaded are
        // awaited before it is returned, so callers find its tab view models in place.
        var overview = await Loaded(ApplicationServiceProvider.CreateInstance<ClientOverviewViewModel>(
            await Service<IClientAppService>().GetClientByIdAsync(client.Id)));
        await TabsLoaded(overview);
        return overview;
    }

    // The list row prints the client sheet, and the company's client letter
    [AvaloniaFact]
    public async Task The_list_prints_the_client_sheet_and_the_company_letter_as_pdf()
    {
        await MasterAsync();
        var client = await NewClientAsync("FICHE");
        var list = await Loaded(ApplicationServiceProvider.CreateInstance<ClientListViewModel>());
        var row = ClientModel.ToClientModel(client);

        // The client sheet is recognised by its "fiche-client-" prefix.
        await PdfOfAsync("fiche-client-", async () => await list.PrintClientCommand.Execute(row));

        // The letter's PDF prefix is the value CreateAsync returns plus a dash. The company
        // document must therefore exist before PrintLetterCommand runs.
        var letter = await Service<ICompanyDocumentService>().CreateAsync("Attestation client", "client");
        await PdfOfAsync(letter + "-", async () => await list.PrintLetterCommand.Execute(row));
    }

    // The record brings the CRM sections (activity, matching, deals) of the loaded CRM module
    [AvaloniaFact]
    public async Task The_record_holds_the_crm_activity_matching_and_deals_sections()
    {
        await MasterAsync();
        var overview = await RecordAsync(await NewClientAsync("CRM"));

        Assert.NotNull(overview.ActivityTabVm);
        Assert.NotNull(overview.MatchingTabVm);
        // DealsTabVm is only required to be a LazyLoadedViewModelBase. It is loaded explicitly
        // here and must finish without a LoadErrorText.
        var deals = Assert.IsAssignableFrom<Apps.MVVM.ViewModels.LazyLoadedViewModelBase>(overview.DealsTabVm);
        await Loaded(deals);
        Assert.Null(deals.LoadErrorText);
    }

    // The properties tab lists the booked parking and prints its sheet; its holder is not deleted; the booking is cancelled
    [AvaloniaFact]
    public async Task The_properties_tab_lists_and_prints_the_parking_whose_holder_is_not_deleted_and_its_booking_is_cancelled()
    {
        await MasterAsync();
        var (client, parking) = await ParkingOwnerAsync("PROPRIO");
        var overview = await RecordAsync(client);

        Assert.Null(overview.PropertiesTabVm!.LoadErrorText);
        // Exactly one property row is expected: the booked parking, at its full 9 000 price.
        var row = Assert.Single(overview.PropertiesTabVm!.Properties);
        Assert.Equal(parking.Id, row.Id);
        Assert.True(row.IsBooked);
        Assert.Equal(9000m, row.Price);
        await PdfOfAsync("fiche-parking-", async () => await overview.PropertiesTabVm.PrintCommand.Execute(row));

        // A client who holds a unit is not deleted from the record.
        overview.ShowDialogDelete.RegisterHandler(async context =>
        {
            await context.Input.ConfirmCommand.Execute();
            context.SetOutput(context.Input);
        });
        await overview.DeleteClientCommand.Execute();
        // The refusal shows up as the localized parking message in SaveErrorText, and the client
        // can still be read afterwards.
        Assert.Equal(LanguageLocalizer.Instance["YouCannotDeleteThisClientBecauseOfParking"], overview.SaveErrorText);
        Assert.NotNull(await Service<IClientAppService>().GetClientByIdAsync(client.Id));

        // The cancel popup is built over the parking dto, and its save command receives the popup
        // itself, which is hidden once the command has run.
        var popup = new CancelClientLinkingPopup(parking);
        popup.Show();
        await ((CancelClientLinkingViewModel)popup.DataContext!).SaveButtonCommand.Execute(popup);
        Assert.False(popup.IsVisible);
        var freed = await Service<IParkingAppService>().GetParkingByIdAsync(parking.Id);
        // Cancelling returns the parking to Available with no client attached.
        Assert.Equal(Status.Available, freed.Status);
        Assert.Null(freed.ClientId);
        await overview.PropertiesTabVm.RefreshCommand.Execute();
        // After a refresh the parking may still be listed, but only as a cancelled row.
        Assert.DoesNotContain(overview.PropertiesTabVm.Properties, p => p.Id == parking.Id && !p.IsCancelled);
    }

    // The statement shows what is owed on the parking, line by line, and opens as PDF
    [AvaloniaFact]
    public async Task The_statement_shows_the_due_and_paid_lines_and_opens_as_pdf()
    {
        await MasterAsync();
        var (client, parking) = await ParkingOwnerAsync("RELEVE");
        var overview = await RecordAsync(client);
        var statement = overview.StatementTabVm!;
        await statement.InitializeAsync();

        var property = Assert.Single(statement.Properties);
        Assert.Equal(parking.Name, property.Name);
        // Two lines are expected: the paid 3 000, and the 6 000 due. The 6 000 line is not overdue
        // because it falls a month ahead.
        Assert.Equal(2, property.Lines.Count);
        Assert.Contains(property.Lines, l => l.HasPaid && !l.HasDue);
        Assert.Contains(property.Lines, l => l.HasDue && !l.IsOverdue);
        Assert.False(property.IsSettled);
        // Outstanding is 9 000 minus the 3 000 paid, which gives 6 000. Both totals are compared
        // as Money.Exact text.
        Assert.Equal(Money.Exact(6000m), statement.OutstandingText);
        Assert.Equal(Money.Exact(3000m), statement.TotalPaidText);

        await PdfOfAsync("releve-", async () => await statement.OpenPdfCommand.Execute());
    }

    // The invoices tab's retry reads the client's invoices again.
    [AvaloniaFact]
    public async Task The_invoices_tabs_retry_reads_the_invoices_again()
    {
        await MasterAsync();
        var client = await NewClientAsync("RETRY");
        var overview = await RecordAsync(client);
        // The draft is created after the record has loaded, so the invoices tab shows it only
        // after RefreshCommand reads the invoices again.
        var invoice = await Service<IInvoiceAppService>().SaveDraftAsync(new SaveInvoiceDto
        {
            Direction = InvoiceDirection.Sale, ClientId = client.Id,
            Lines = [new InvoiceLineDto { Description = "Frais de dossier", Quantity = 1, UnitPrice = 10000m, VatRate = 19 }],
        });

        await overview.InvoicesTabVm!.RefreshCommand.Execute();
        Assert.Equal(invoice.Id, Assert.Single(overview.InvoicesTabVm.Invoices).Dto.Id);
    }

    // The client's invoices, cash movements and credit files in their tabs
    [AvaloniaFact]
    public async Task The_invoices_transactions_and_credit_tabs_show_what_the_client_has()
    {
        await MasterAsync();
        var client = await NewClientAsync("FACTURES");
        var invoice = await Service<IInvoiceAppService>().SaveDraftAsync(new SaveInvoiceDto
        {
            Direction = InvoiceDirection.Sale, ClientId = client.Id,
            Lines = [new InvoiceLineDto { Description = "Frais de dossier", Quantity = 1, UnitPrice = 10000m, VatRate = 19 }],
        });

        // Two cash movements of the client, in two programmes.
        var tag = "CL08-" + Guid.NewGuid().ToString("N")[..6];
        // Each amount gets its own new project and its own incoming cash movement for the client,
        // with the shared tag as its comment.
        foreach (var amount in new[] { 2500m, 1000m })
        {
            var project = await Service<IProjectAppService>().CreateAsync(new CreateProjectDto { Name = "Résidence " + tag + amount, Blocs = [] });
            var form = ApplicationServiceProvider.CreateInstance<AddCashierViewModel>();
            // The form fills ProjectList on its own, so the project is picked only once that list
            // exists.
            await Until(() => form.ProjectList is not null);
            form.SelectedTransactionType = TransactionType.In;
            form.SelectedCashierType = CashierType.Cash;
            form.SelectedProject = form.ProjectList!.Single(p => p.Id == project.Id);
            form.SelectedEntityType = CashierEntityType.Client;
            form.SelectedClient = client;
            form.CashierLocal.Amount = amount;
            form.CashierLocal.Comment = tag;
            await form.SaveButtonCommand.Execute();
        }

        var overview = await RecordAsync(client);
        await overview.InvoicesTabVm!.InitializeAsync();
        var invoiceRow = Assert.Single(overview.InvoicesTabVm.Invoices);
        Assert.Equal(invoice.Id, invoiceRow.Dto.Id);
        // The expected total comes from the invoice's own TotalInclTax rather than a fixed figure.
        Assert.Equal(Money.Exact(invoice.TotalInclTax), overview.InvoicesTabVm.TotalText);

        await overview.TransactionTabVm!.InitializeAsync();
        Assert.Null(overview.TransactionTabVm.LoadErrorText);
        // Only movements carrying this run's tag are counted. There must be two of them, in two
        // projects.
        Assert.Equal(2, overview.TransactionTabVm.Transactions.Count(t => t.Comment == tag));
        Assert.Equal(2, overview.TransactionTabVm.Projects!.Count);
        // The incoming total is 2 500 plus 1 000, which gives 3 500.
        Assert.Equal(3500m, overview.TransactionTabVm.TotalIncomingPayments);

        await overview.CreditTabVm!.InitializeAsync();
        Assert.False(overview.CreditTabVm.HasFiles);
    }

    // A document is added from the record, replaced, then deleted from its tab
    [AvaloniaFact]
    public async Task A_document_is_added_replaced_and_deleted_from_the_record()
    {
        await MasterAsync();
        var overview = await RecordAsync(await NewClientAsync("DOCS"));
        var tab = overview.DocumentTabVm!;
        Assert.False(tab.HasDocuments);

        // The record's "upload" form (Module Contact, the client's id), as UploadDocumentCommand opens it.
        var add = new AddEditDocumentViewModel(Module.Contact, overview.Id);
        // Saving is disabled until a file has been chosen.
        Assert.False(await add.SaveCommand.CanExecute.FirstAsync());
        add.UseFile("cni.pdf", "%PDF-1.4 one"u8.ToArray());
        await add.SaveCommand.Execute();
        Assert.Null(add.Error);
        await tab.InitializeAsync();
        var stored = Assert.Single(tab.DocumentsList);
        // The stored name is the file name without its extension.
        Assert.Equal("cni", stored.Name);

        // This constructor edits the stored document. After it saves a differently named file, the
        // tab still holds one document and its FileName stays "cni.pdf".
        var replace = new AddEditDocumentViewModel(stored);
        replace.UseFile("cni-recto-verso.pdf", "%PDF-1.4 two"u8.ToArray());
        await replace.SaveCommand.Execute();
        Assert.Null(replace.Error);
        await tab.InitializeAsync();
        Assert.Equal("cni.pdf", Assert.Single(tab.DocumentsList).FileName);

        await WithMainWindowAsync(async main =>
        {
            // The deletion is started but not awaited, because it waits on its confirmation
            // dialog. ConfirmDialogAsync confirms that dialog, and only then is the deletion
            // expected to report true.
            var deletion = DocumentDeletion.ConfirmAndDeleteAsync(tab.DocumentsList[0], main);
            await ConfirmDialogAsync(main);
            Assert.True(await deletion);
        });
        await tab.InitializeAsync();
        Assert.False(tab.HasDocuments);
    }
}
