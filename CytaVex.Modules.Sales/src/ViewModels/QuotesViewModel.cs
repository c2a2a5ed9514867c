/*
 * Shows sales quotes as a paged list that can be filtered by status and searched, with actions on
 * each row. The constructor wires the commands. It also subscribes to the status filter and the
 * search text, and each of those resets to page 1 and reloads. OnLoadAsync runs two server passes
 * that may fail without blocking, then calls LoadAsync. Every action that changes data ends by
 * calling LoadAsync, which rebuilds Quotes from the server. OpenAsync and OpenEditorAsync share
 * one lock, so only one detail or editor opens at a time. Send and accept write InfoMessage, whose
 * computed HasInfo must be raised by hand.
 */
namespace CytaVex.Modules.Sales.ViewModels;

using System.Reactive;
using System.Reactive.Linq;
using CytaVex.Apps.MVVM.Controls.ViewModels;
using CytaVex.Apps.MVVM.Controls.Views;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Export;
using CytaVex.Modularity;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Domain;
using CytaVex.Crm;
using CytaVex.Sales;
using CytaVex.Projects.Blocs.Floors.Appartments;
using CytaVex.Projects.Premises;
using CytaVex.Projects.Parkings;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Collections.ObjectModel;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;

/// <summary>
/// HostScreen is stored as given, so it stays null when the constructor gets no screen.
/// </summary>
public class QuotesViewModel : PagedListViewModelBase, IRoutableViewModel
{
    private readonly IQuoteAppService quotes;
    private readonly IEntityUi _entityUi;
    private readonly IApartmentAppService apartments;
    private readonly IPremiseAppService premises;
    private readonly IParkingAppService parkings;
    /// <summary>
    /// Created with a count of one and only tried with WaitAsync(0). A second open or edit while
    /// one is showing is dropped, not queued.
    /// </summary>
    private readonly SemaphoreSlim _navigationLock;

    protected override IReadOnlyCollection<string> WatchedEntities => ["Quote"];

    public QuotesViewModel(IQuoteAppService quotes, IEntityUi entityUi, IApartmentAppService apartments, IPremiseAppService premises, IParkingAppService parkings, IScreen? screen = null)
    {
        this._navigationLock = new SemaphoreSlim(1, 1);

        this.Quotes = new ObservableCollection<QuoteRow>();
        this.SearchText = string.Empty;
        this.InfoMessage = string.Empty;
        // The first option carries a null status. LoadAsync and ExportAsync send
        // StatusFilter?.Value, so choosing "All" and having no selection both send a null Status.
        this.StatusOptions =
        [
            new QuoteStatusOption(null, LanguageLocalizer.Instance["All"]),
            new QuoteStatusOption(QuoteStatus.Draft, LanguageLocalizer.Instance["QuoteStatus_Draft"]),
            new QuoteStatusOption(QuoteStatus.Sent, LanguageLocalizer.Instance["QuoteStatus_Sent"]),
            new QuoteStatusOption(QuoteStatus.Accepted, LanguageLocalizer.Instance["QuoteStatus_Accepted"]),
            new QuoteStatusOption(QuoteStatus.Refused, LanguageLocalizer.Instance["QuoteStatus_Refused"]),
            new QuoteStatusOption(QuoteStatus.Expired, LanguageLocalizer.Instance["QuoteStatus_Expired"]),
            new QuoteStatusOption(QuoteStatus.Cancelled, LanguageLocalizer.Instance["QuoteStatus_Cancelled"])
        ];

        this.quotes = quotes;
        this._entityUi = entityUi;
        this.apartments = apartments;
        this.premises = premises;
        this.parkings = parkings;
        this.HostScreen = screen;

        this.RefreshCommand = ReactiveCommand.CreateFromTask(this.LoadAsync);
        this.ExportCommand = ReactiveCommand.CreateFromTask(this.ExportAsync);
        this.OpenCommand = ReactiveCommand.CreateFromTask<QuoteRow>(this.OpenAsync);
        this.EditCommand = ReactiveCommand.CreateFromTask<QuoteRow>(this.OpenEditorAsync);
        this.SendCommand = ReactiveCommand.CreateFromTask<QuoteRow>(this.SendAsync);
        this.AcceptCommand = ReactiveCommand.CreateFromTask<QuoteRow>(this.AcceptAsync);
        this.RefuseCommand = ReactiveCommand.CreateFromTask<QuoteRow>(this.RefuseAsync);
        this.CancelQuoteCommand = ReactiveCommand.CreateFromTask<QuoteRow>(this.CancelAsync);
        this.DuplicateCommand = ReactiveCommand.CreateFromTask<QuoteRow>(this.DuplicateAsync);
        this.PrintCommand = ReactiveCommand.CreateFromTask<QuoteRow>(this.PrintAsync);
        this.OpenClientCommand = ReactiveCommand.CreateFromTask<QuoteRow>(async row =>
        {
            // Skipped when the entity UI cannot open clients. This command does not take the
            // navigation lock.
            if (row is null || !_entityUi.CanOpen("client"))
            {
                return;
            }

            await _entityUi.OpenDetailAsync(new EntityRef("client", row.Dto.ClientId));
        });

        this.OpenPropertyCommand = ReactiveCommand.CreateFromTask<QuoteRow>(async row =>
        {
            if (row is null)
            {
                return;
            }

            // Any kind other than the three named falls back to the "listing" key, which still has
            // to pass the CanOpen check below.
            var key = row.Dto.PropertyKind switch
            {
                PropertyKind.Apartment => "apartment",
                PropertyKind.Local => "local",
                PropertyKind.Parking => "parking",
                _ => "listing"
            };

            if (!_entityUi.CanOpen(key))
            {
                return;
            }

            await _entityUi.OpenDetailAsync(new EntityRef(key, row.Dto.PropertyId));
        });

        // Skip(1) drops the value WhenAnyValue emits on subscription, so building the view model
        // does not start a load here. The page goes back to 1 so a narrower filter is not asked
        // for a page past its new total. LoadAsync catches its own errors, so the task is
        // discarded.
        this.WhenAnyValue(x => x.StatusFilter)
            .Skip(1)
            .Subscribe(status =>
            {
                this.CurrentPage = 1;
                _ = this.LoadAsync();
            });

        // Throttle waits until the text has been still for 250 ms. For example, typing "abc"
        // quickly starts one load, searching for "abc". Throttle emits off the UI thread, so
        // ObserveOn brings the page reset and the load back to the main scheduler.
        this.WhenAnyValue(x => x.SearchText)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(250))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(text =>
            {
                this.CurrentPage = 1;
                _ = this.LoadAsync();
            });

        this.Columns = DeclareColumns();
        this.BeginLoading();
    }

    public IScreen HostScreen { get; }

    /// <summary>
    /// Made on each read from the first five characters of a new GUID, so two reads almost never
    /// return the same segment.
    /// </summary>
    public string UrlPathSegment => Guid.NewGuid().ToString().Substring(0, 5);

    /// <summary>
    /// Expiration implicite à l'ouverture de la liste : un devis envoyé à validité
    /// dépassée bascule Expiré avant l'affichage. Le même chargement relance d'abord les devis
    /// proches de l'expiration. Les deux bascules sont best-effort : un échec ne bloque
    /// pas l'affichage de la liste.
    /// </summary>
    protected override async Task OnLoadAsync()
    {
        // The reminder runs before the expiry pass. Each call has its own try, so a failed
        // reminder does not skip the expiry. The list loads after both, so it shows any status
        // they changed.
        try
        {
            await this.quotes.RemindExpiringAsync();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Relance des devis proches de l'expiration (AB#1144)");
        }

        try
        {
            await this.quotes.ExpireOverdueAsync();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Expiration des devis à l'ouverture de la liste (RG-5)");
        }

        await this.LoadAsync();
    }

    /// <summary>
    /// Logs the initialization error and shows its raw message as the load error. The method does
    /// nothing asynchronous.
    /// </summary>
    protected override Task ReportLoadFailureAsync(Exception exception)
    {
        AppLog.Error(exception, "Quotes initialization failed");
        this.DisplayLoadError(exception.Message);
        return Task.CompletedTask;
    }

    [Reactive] public ObservableCollection<QuoteRow> Quotes { get; set; }

    [Reactive] public bool HasQuotes { get; set; }

    /// <summary>Recherche libre : reconduite côté serveur.</summary>
    [Reactive] public string SearchText { get; set; }

    /// <summary>Message d'information éventuel (ex. envoi suspendu par validation).</summary>
    [Reactive] public string InfoMessage { get; set; }

    /// <summary>
    /// Computed and not reactive. Whoever sets InfoMessage must raise a change for HasInfo, as
    /// SendAsync and AcceptAsync do.
    /// </summary>
    public bool HasInfo => !string.IsNullOrEmpty(this.InfoMessage);

    public List<QuoteStatusOption> StatusOptions { get; }

    [Reactive] public QuoteStatusOption? StatusFilter { get; set; }

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<Unit, Unit> ExportCommand { get; }
    public ReactiveCommand<QuoteRow, Unit> OpenCommand { get; }
    public ReactiveCommand<QuoteRow, Unit> EditCommand { get; }
    public ReactiveCommand<QuoteRow, Unit> SendCommand { get; }
    public ReactiveCommand<QuoteRow, Unit> AcceptCommand { get; }
    public ReactiveCommand<QuoteRow, Unit> RefuseCommand { get; }
    public ReactiveCommand<QuoteRow, Unit> CancelQuoteCommand { get; }
    public ReactiveCommand<QuoteRow, Unit> DuplicateCommand { get; }
    public ReactiveCommand<QuoteRow, Unit> PrintCommand { get; }
    public ReactiveCommand<QuoteRow, Unit> OpenClientCommand { get; }
    public ReactiveCommand<QuoteRow, Unit> OpenPropertyCommand { get; }

    private static ListColumnSet DeclareColumns()
    {
        return new ListColumnSet(
            "Quotes",
            null,
            true,
            new ColumnOption("Number", "Number", true, true, true),
            new ColumnOption("Client", "Client", true, false, true),
            new ColumnOption("Property", "Property", true, false, true),
            new ColumnOption("Validity", "Validity", true, false, true),
            new ColumnOption("QuoteSeller", "QuoteSeller", true, false, false),
            new ColumnOption("Discount", "Discount", true, false, false),
            new ColumnOption("Status", "Status", true, false, true),
            new ColumnOption("QuoteProposedPrice", "QuoteProposedPrice", true, false, true));
    }

    /// <summary>
    /// Paging changes from the base class go through the same request-building path as filters and
    /// search.
    /// </summary>
    protected override Task LoadPageAsync() => this.LoadAsync();

    private async Task LoadAsync()
    {
        // Clears any earlier load error first, so a successful reload removes a message left by a
        // failed one.
        this.ClearLoadError();

        try
        {
            this.Loaded(false);

            // With no current sort, SortKey is null and SortDescending is false. Search is
            // trimmed, and whitespace-only text becomes null. For example, "  A12 " is sent as
            // "A12" and "   " is sent as null.
            var request = new PagedQuoteRequestDto
            {
                SkipCount = this.PageSkipCount,
                MaxResultCount = this.PageSize,
                SortKey = this.CurrentSort?.Key,
                SortDescending = this.CurrentSort?.IsDescending ?? false,
                Status = this.StatusFilter?.Value,
                Search = string.IsNullOrWhiteSpace(this.SearchText) ? null : this.SearchText.Trim()
            };
            var result = await this.quotes.GetPagedAsync(request);

            // Replaces the whole collection instead of editing it, so the bound list sees a single
            // property change. HasQuotes and the paging totals come from the new page's count.
            this.Quotes = new ObservableCollection<QuoteRow>(
                result.Items.Select(q => new QuoteRow(q)));
            this.HasQuotes = this.Quotes.Count > 0;
            this.UpdatePagingTotals(result.TotalCount, this.Quotes.Count);
        }
        catch (Exception ex)
        {
            // The raw message goes to DisplayError. The same message is also used as a
            // localization key for the load error.
            AppLog.Error(ex, "Chargement des devis");
            this.DisplayError(ex.Message);
            this.DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }
        finally
        {
            // Runs on success and on failure, so the loading state is always cleared.
            this.Loaded(true);
        }
    }

    private async Task OpenAsync(QuoteRow? row)
    {
        if (row is null)
        {
            return;
        }

        if (!_entityUi.CanOpen("quote"))
        {
            return;
        }

        // A zero timeout tries for the lock without waiting. It returns false at once when an open
        // or edit already holds it, so a double click opens the detail only once.
        if (!await _navigationLock.WaitAsync(0))
        {
            return;
        }

        try
        {
            await _entityUi.OpenDetailAsync(new EntityRef("quote", row.Dto.Id));
            // The reload happens after OpenDetailAsync completes, while the lock is still held, so
            // no second open can start in between.
            await this.LoadAsync();
        }
        finally
        {
            _navigationLock.Release();
        }
    }

    private async Task OpenEditorAsync(QuoteRow? row)
    {
        // Only draft quotes can be edited. Other rows return before the lock is taken.
        if (row is null || !row.IsDraft)
        {
            return;
        }

        if (!await _navigationLock.WaitAsync(0))
        {
            return;
        }

        try
        {
            // The editor gets the quote's property kind and id together with the DTO, and the view
            // model is created through the service provider with this context.
            var context = new QuoteEditorContext(row.Dto.PropertyKind, row.Dto.PropertyId, row.Dto);
            var viewModel = (AddEditQuoteViewModel)ApplicationServiceProvider.CreateInstance(typeof(AddEditQuoteViewModel), context)!;
            var result = await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditQuoteViewModel>(viewModel, false, false, true);
            // A null result from the sliding panel skips the reload. The finally block still
            // releases the lock on this early return.
            if (result is null)
            {
                return;
            }

            await this.LoadAsync();
        }
        finally
        {
            _navigationLock.Release();
        }
    }

    private async Task SendAsync(QuoteRow? row)
    {
        if (row is null || !row.IsDraft)
        {
            return;
        }

        // The dialog needs a desktop lifetime for its owner window. In any other lifetime, sending
        // does nothing.
        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime)
        {
            return;
        }

        var dialog = new ConfirmationWindow
        {
            DataContext = new ConfirmationViewModel(
                async Task () =>
                {
                    // This runs inside the confirmation callback, so its errors are caught and
                    // shown here. The command's own task ends when the dialog closes.
                    try
                    {
                        this.InfoMessage = string.Empty;
                        var outcome = await this.quotes.SendAsync(row.Dto.Id);
                        // An outcome that is not Sent is not an error. It shows the suspension
                        // notice instead, and the list still reloads.
                        if (!outcome.Sent)
                        {
                            this.InfoMessage = LanguageLocalizer.Instance["QuoteSuspendedByValidation"];
                        }

                        this.RaisePropertyChanged(nameof(HasInfo));
                        await this.LoadAsync();
                    }
                    catch (Exception exception)
                    {
                        this.DisplayError(exception.Message);
                    }
                },
                LanguageLocalizer.Instance["QuoteSendConfirm"],
                confirmText: LanguageLocalizer.Instance["Send"])
        };

        await dialog.ShowDialog(lifetime.MainWindow!);
    }

    private async Task AcceptAsync(QuoteRow? row)
    {
        // Only sent quotes can be accepted. The acceptance helper gets the quote service and the
        // three property services.
        if (row is null || !row.IsSent)
        {
            return;
        }

        this.InfoMessage = string.Empty;
        var outcome = await QuoteAcceptance.AcceptAsync(row.Dto, this.quotes, this.apartments, this.premises, this.parkings);
        // A refused acceptance shows its Error and returns before the info message is set or the
        // list reloads.
        if (!outcome.Accepted)
        {
            this.DisplayError(outcome.Error!);
            return;
        }

        // An accepted outcome can still carry an Error. It is shown, and the info message and
        // reload below still run.
        if (!string.IsNullOrEmpty(outcome.Error))
        {
            this.DisplayError(outcome.Error);
        }

        this.InfoMessage = outcome.Info ?? string.Empty;
        this.RaisePropertyChanged(nameof(HasInfo));
        await this.LoadAsync();
    }

    private async Task RefuseAsync(QuoteRow? row)
    {
        // Only sent quotes can be refused. Refusing asks for no confirmation.
        if (row is null || !row.IsSent)
        {
            return;
        }

        try
        {
            await this.quotes.RefuseAsync(row.Dto.Id);
            await this.LoadAsync();
        }
        catch (Exception exception)
        {
            this.DisplayError(exception.Message);
        }
    }

    private async Task CancelAsync(QuoteRow? row)
    {
        // The row's CanCancel flag decides whether cancelling is offered. The confirmation is
        // shown with the Danger nature.
        if (row is null || !row.CanCancel)
        {
            return;
        }

        if (Avalonia.Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime)
        {
            return;
        }

        var dialog = new ConfirmationWindow
        {
            DataContext = new ConfirmationViewModel(
                async Task () =>
                {
                    try
                    {
                        await this.quotes.CancelAsync(row.Dto.Id);
                        await this.LoadAsync();
                    }
                    catch (Exception exception)
                    {
                        this.DisplayError(exception.Message);
                    }
                },
                LanguageLocalizer.Instance["QuoteCancelConfirm"],
                confirmText: LanguageLocalizer.Instance["Cancel"],
                actionType: ConfirmationNature.Danger)
        };

        await dialog.ShowDialog(lifetime.MainWindow!);
    }

    private async Task DuplicateAsync(QuoteRow? row)
    {
        // Duplicating needs the row's CanDuplicate flag. It reloads so the new copy appears in the
        // list.
        if (row is null || !row.CanDuplicate)
        {
            return;
        }

        try
        {
            await this.quotes.DuplicateAsync(row.Dto.Id);
            await this.LoadAsync();
        }
        catch (Exception exception)
        {
            this.DisplayError(exception.Message);
        }
    }

    private async Task PrintAsync(QuoteRow? row)
    {
        if (row is null)
        {
            return;
        }

        try
        {
            // Opening the document changes no data, so there is no reload.
            await this.quotes.OpenDocumentAsync(row.Dto.Id);
        }
        catch (Exception exception)
        {
            // The quote number is logged with the error to show which document failed.
            AppLog.Error(exception, "Impression du devis {Number}", row.NumberText);
            this.DisplayError(exception.Message);
        }
    }

    private async Task ExportAsync()
    {
        try
        {
            // The export ignores the current page and sort but keeps the status filter and the
            // trimmed search. It asks for up to 100,000 rows from the first row on, so any quotes
            // past that count are left out.
            var request = new PagedQuoteRequestDto
            {
                SkipCount = 0,
                MaxResultCount = 100_000,
                Status = this.StatusFilter?.Value,
                Search = string.IsNullOrWhiteSpace(this.SearchText) ? null : this.SearchText.Trim()
            };
            var result = await this.quotes.GetPagedAsync(request);

            // Each row's ten values follow the same order as the ten headers.
            await CsvExporter.ExportAsync(
                "devis",
                new[] { "Numero", "Client", "Bien", "Vendeur", "Bareme", "Propose", "RemisePct", "Validite", "Etat", "DecideLe" },
                result.Items.Select(q => (IReadOnlyList<object?>)new object?[]
                {
                    q.Number, q.ClientName, q.PropertyLabel, q.SellerName, q.ListPrice, q.ProposedPrice,
                    q.DiscountPercent, q.ValidUntil, q.Status, q.DecidedAt
                }).ToList());
        }
        catch (Exception exception)
        {
            // Errors from the query or from the export are shown with their raw message.
            this.DisplayError(exception.Message);
        }
    }
}
