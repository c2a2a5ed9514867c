/*
 * Shows a paged, filtered list of credit files and lets the user deposit a file or record the
 * bank's approval or rejection from its row. CreditFileRow wraps one record with display text,
 * status chip keys and the editable decision inputs. CreditFilesViewModel fetches files through
 * the service, then applies the free-text search and paging locally, and reloads after every
 * change. Filter changes are throttled, and each load takes a version number so that only the
 * newest load writes its results. Banks are fetched once in OnLoadAsync, before the first list
 * load.
 */
#nullable enable
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reactive;
using System.Reactive.Linq;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Financing;
using CytaVex.Formatting;
using CytaVex.Modularity;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Financing.ViewModels;

/// <summary>
/// One credit file of the list: number, bank, client, property, amounts, status and the signals
/// of its follow-up, with the inline bank decision input.
/// </summary>
public sealed class CreditFileRow : ReactiveObject
{
    public CreditFileRow(CreditFileDto dto)
    {
        Dto = dto;
        // The accent is computed once per row. Approved through won are green, deposited is blue,
        // rejected is red, and any other status, such as in constitution, is gold. A status change
        // therefore shows only after rows are rebuilt by a reload.
        var accent = dto.Status switch
        {
            CreditFileStatus.Approved or CreditFileStatus.Disbursing or CreditFileStatus.Disbursed or CreditFileStatus.Won => "GreenBrush",
            CreditFileStatus.Deposited => "BlueBrush",
            CreditFileStatus.Rejected => "RedBrush",
            _ => "GoldBrush",
        };
        StatusBgKey = ChipPalette.Soft(accent);
        StatusFgKey = ChipPalette.Strong(accent);
    }

    public CreditFileDto Dto { get; }
    public string Number => Dto.Number;
    public string BankName => Dto.BankName;
    public string ClientName => Dto.ClientName;
    public string ApartmentName => Dto.ApartmentName;
    public string RequestedText => Money.Format(Dto.RequestedAmount);
    public bool HasApproved => Dto.ApprovedAmount.HasValue;
    /// <summary>
    /// Empty when there is no approved amount. HasApproved tells the view whether to show it.
    /// </summary>
    public string ApprovedText => Dto.ApprovedAmount is { } approved ? Money.Format(approved) : string.Empty;
    /// <summary>
    /// The enum name itself is the localization key.
    /// </summary>
    public string StatusLabel => LanguageLocalizer.Instance[Dto.Status.ToString()];
    public string StatusBgKey { get; }
    public string StatusFgKey { get; }

    /// <summary>The date of the last step: the decision, else the deposit.</summary>
    public bool HasStatusDate => (Dto.DecidedAt ?? Dto.DepositedAt).HasValue;
    /// <summary>
    /// Uses the decision date if set, else the deposit date. HasStatusDate is false when neither is
    /// set.
    /// </summary>
    public string StatusDateText => FrenchTypography.ShortDate(Dto.DecidedAt ?? Dto.DepositedAt);
    public bool IsConstitutionStale => Dto.IsConstitutionStale;
    public bool NeedsAdvisorFollowUp => Dto.NeedsAdvisorFollowUp;
    public bool IsReadyToDeposit => Dto.IsReadyToDeposit;
    public bool HasPending => Dto.PendingDocumentCount > 0;
    public string PendingText => Plural.Sentence(Dto.PendingDocumentCount, "CreditPendingDocumentOne", "CreditPendingDocumentMany");
    public bool IsRejected => Dto.Status == CreditFileStatus.Rejected;
    public string RejectionReason => Dto.RejectionReason ?? string.Empty;
    /// <summary>
    /// Deposit is offered only in constitution, and the bank decision only once deposited. These
    /// flags gate the row actions.
    /// </summary>
    public bool CanDeposit => Dto.Status == CreditFileStatus.InConstitution;
    public bool CanDecide => Dto.Status == CreditFileStatus.Deposited;

    /// <summary>
    /// The decision inputs live on each row, so drafts don't mix between rows. They disappear when
    /// a reload rebuilds the rows.
    /// </summary>
    [Reactive] public bool IsDeciding { get; set; }
    [Reactive] public string AmountInput { get; set; } = string.Empty;
    [Reactive] public DateTime? ValidUntilInput { get; set; }
    [Reactive] public string ReasonInput { get; set; } = string.Empty;
}

/// <summary>
/// Liaison bancaire: the clients' credit files, filtered by status, bank and stalled files, with
/// the deposit and the bank's decision recorded from the list.
/// </summary>
public class CreditFilesViewModel : PagedListViewModelBase, IRoutableViewModel
{
    private readonly ICreditFileService _files;
    private readonly IEntityUi _entityUi;
    /// <summary>
    /// Incremented at the start of every load and compared after the fetch to tell the newest load
    /// from stale ones.
    /// </summary>
    private int _loadVersion;

    protected override IReadOnlyCollection<string> WatchedEntities => ["CreditFile"];

    public CreditFilesViewModel(ICreditFileService files, IEntityUi entityUi, IScreen? screen = null)
    {
        _files = files;
        _entityUi = entityUi;
        HostScreen = screen!;
        // The leading null is the all-statuses entry. As StatusFilter it sends no status in the
        // filter.
        Statuses = [null, CreditFileStatus.InConstitution, CreditFileStatus.Deposited, CreditFileStatus.Approved,
            CreditFileStatus.Disbursing, CreditFileStatus.Disbursed, CreditFileStatus.Rejected];

        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        NewCommand = ReactiveCommand.CreateFromTask(NewAsync);
        OpenCommand = ReactiveCommand.CreateFromTask<CreditFileRow>(OpenAsync);
        // Records today as the deposit date, then reloads through RunAsync.
        DepositCommand = ReactiveCommand.CreateFromTask<CreditFileRow>(row => RunAsync(row, r => _files.DepositAsync(r.Dto.Id, DateTime.Today)));
        BeginDecideCommand = ReactiveCommand.Create<CreditFileRow>(row =>
        {
            if (row is null) return;
            // Pre-fills the requested amount in the current culture with at most two decimals and
            // no grouping: 1234.5 becomes "1234.5" or "1234,5". ApproveAsync parses with the same
            // culture, so the text round-trips.
            row.AmountInput = row.Dto.RequestedAmount.ToString("0.##", CultureInfo.CurrentCulture);
            row.IsDeciding = true;
        });
        ConfirmApproveCommand = ReactiveCommand.CreateFromTask<CreditFileRow>(ApproveAsync);
        ConfirmRejectCommand = ReactiveCommand.CreateFromTask<CreditFileRow>(RejectAsync);
        // Closes the inline input but keeps what was typed.
        DismissCommand = ReactiveCommand.Create<CreditFileRow>(row => { if (row is not null) row.IsDeciding = false; });

        // Skip(1) drops the value emitted on subscription, so construction loads only through
        // BeginLoading. Throttle waits for 250 ms of quiet, so typing a search triggers one load.
        // ObserveOn keeps the bound property writes on the UI thread. The task is discarded
        // because LoadAsync handles its own errors.
        this.WhenAnyValue(x => x.StatusFilter, x => x.BankFilter, x => x.StaleOnly, x => x.Search)
            .Skip(1)
            .Throttle(TimeSpan.FromMilliseconds(250))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(filters => _ = LoadAsync());
        BeginLoading();
    }

    public IScreen HostScreen { get; }
    public string UrlPathSegment => "creditfiles";

    public List<CreditFileStatus?> Statuses { get; }
    [Reactive] public CreditFileStatus? StatusFilter { get; set; }
    [Reactive] public List<BankDto> Banks { get; private set; } = [];
    [Reactive] public BankDto? BankFilter { get; set; }
    [Reactive] public bool StaleOnly { get; set; }
    [Reactive] public string Search { get; set; } = string.Empty;
    [Reactive] public ObservableCollection<CreditFileRow> Files { get; private set; } = [];
    [Reactive] public string SummaryText { get; private set; } = string.Empty;
    /// <summary>
    /// Computed, not reactive, so LoadAsync raises its change itself.
    /// </summary>
    public bool HasFiles => Files.Count > 0;

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<Unit, Unit> NewCommand { get; }
    public ReactiveCommand<CreditFileRow, Unit> OpenCommand { get; }
    public ReactiveCommand<CreditFileRow, Unit> DepositCommand { get; }
    public ReactiveCommand<CreditFileRow, Unit> BeginDecideCommand { get; }
    public ReactiveCommand<CreditFileRow, Unit> ConfirmApproveCommand { get; }
    public ReactiveCommand<CreditFileRow, Unit> ConfirmRejectCommand { get; }
    public ReactiveCommand<CreditFileRow, Unit> DismissCommand { get; }

    protected override async Task OnLoadAsync()
    {
        Banks = await _files.GetBanksAsync();
        await LoadAsync();
    }

    /// <summary>
    /// A page change refetches every matching file and slices again.
    /// </summary>
    protected override Task LoadPageAsync() => LoadAsync();

    private async Task LoadAsync()
    {
        ClearLoadError();
        // A filter changed during the fetch starts a newer load and raises the counter, which
        // makes this version stale.
        var version = ++_loadVersion;
        try
        {
            // Loaded(false) here and Loaded(true) in finally bracket every load.
            Loaded(false);
            var files = await _files.GetFilesAsync(new CreditFileFilterDto
            {
                Status = StatusFilter,
                BankId = BankFilter?.Id,
                StaleOnly = StaleOnly
            });
            // A load superseded by a newer one (a filter changed meanwhile) discards its results.
            if (version != _loadVersion) return;
            // The free text applies on the loaded files: number, client, property or bank.
            var text = Search?.Trim();
            // A null or blank search skips filtering. For example, "cr-12" matches the number
            // "CR-12…" whatever its case.
            if (!string.IsNullOrEmpty(text))
                files = files.Where(f => $"{f.Number} {f.ClientName} {f.ApartmentName} {f.BankName}"
                    .Contains(text, StringComparison.OrdinalIgnoreCase)).ToList();

            // Paging comes after the search, so page and totals both reflect the filtered set.
            var page = files.Skip(PageSkipCount).Take(PageSize).Select(f => new CreditFileRow(f));
            Files = new ObservableCollection<CreditFileRow>(page);
            // Both figures cover all filtered files, not only the current page.
            SummaryText = string.Format(LanguageLocalizer.Instance["CreditFilesSummaryFormat"],
                files.Count, files.Count(f => f.IsOpen));
            UpdatePagingTotals(files.Count, Files.Count);
        }
        catch (Exception ex)
        {
            // Every failure is logged, but only the newest load shows its error.
            AppLog.Error(ex, "Chargement des dossiers de crédit");
            if (version != _loadVersion) return;
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }
        finally
        {
            // Runs on success, failure and the early return alike.
            this.RaisePropertyChanged(nameof(HasFiles));
            Loaded(true);
        }
    }

    private async Task NewAsync()
    {
        // A context holding null opens the editor for a new file. The list reloads once the
        // sliding panel call returns.
        var editor = (AddEditCreditFileViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(AddEditCreditFileViewModel), new CreditFileEditorContext(null))!;
        await SlidingContentService.Instance.OpenSlidingContentAsync<AddEditCreditFileViewModel>(editor);
        await LoadAsync();
    }

    private async Task OpenAsync(CreditFileRow? row)
    {
        // A null row or a refused kind opens nothing. A reload follows the detail call.
        if (row is null || !_entityUi.CanOpen(CreditFileUiProvider.CreditFile)) return;
        await _entityUi.OpenDetailAsync(new EntityRef(CreditFileUiProvider.CreditFile, row.Dto.Id));
        await LoadAsync();
    }

    private async Task ApproveAsync(CreditFileRow? row)
    {
        if (row is null) return;
        // The amount must parse in the current culture and be positive. "0" or "abc" show the hint
        // and nothing is sent. The validity date stays optional.
        if (!decimal.TryParse(row.AmountInput, NumberStyles.Number, CultureInfo.CurrentCulture, out var amount) || amount <= 0)
        {
            DisplayError(LanguageLocalizer.Instance["CreditFileApprovedAmountHint"]);
            return;
        }

        await RunAsync(row, r => _files.ApproveAsync(r.Dto.Id, DateTime.Today, amount, r.ValidUntilInput));
    }

    private async Task RejectAsync(CreditFileRow? row)
    {
        if (row is null) return;
        // A reason is required. Blank text shows the hint, otherwise it is trimmed before sending.
        if (string.IsNullOrWhiteSpace(row.ReasonInput))
        {
            DisplayError(LanguageLocalizer.Instance["CreditFileRejectionHint"]);
            return;
        }

        await RunAsync(row, r => _files.RejectAsync(r.Dto.Id, DateTime.Today, r.ReasonInput.Trim()));
    }

    /// <summary>Runs one step on the file; a failure shows its message, a success reloads the list.</summary>
    private async Task RunAsync(CreditFileRow? row, Func<CreditFileRow, Task> step)
    {
        // Reloads only after the step succeeds. On failure the row keeps its inputs, and the
        // exception message is used as a localization key. Load errors never reach this catch,
        // since LoadAsync handles them.
        if (row is null) return;
        try
        {
            await step(row);
            await LoadAsync();
        }
        catch (Exception ex)
        {
            DisplayError(LanguageLocalizer.Instance[ex.Message]);
        }
    }
}
