/*
 * Loads every owner balance in one service call and keeps the full list in `_all`; sorting and
 * paging then run in memory over that list, so turning a page never queries again. Each visible
 * item becomes an `OwnerBalanceRow`, which formats amounts and picks a brush from the amount due.
 * A payout opens `PayoutOwnerViewModel` in a sliding panel and reloads everything when that panel
 * returns a result. A statement opens the owner's document for the `From`–`To` range.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using Avalonia.Threading;
using CytaVex.Apps.MVVM.Models;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Lists;
using CytaVex.Rentals;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Rentals.ViewModels;

/// <summary>Un propriétaire et son solde de compte dans la liste.</summary>
public sealed class OwnerBalanceRow(OwnerBalanceDto dto) : ReactiveObject
{
    public OwnerBalanceDto Dto { get; } = dto;

    public string OwnerName => Dto.OwnerName;

    public string CollectedText => Money.Exact(Dto.Collected);

    public string FeesText => Money.Exact(Dto.Fees);

    public string PaidOutText => Money.Exact(Dto.PaidOut);

    public string DueText => Money.Exact(Dto.Due);

    /// <summary>
    /// Rows with nothing due, or a negative balance, can't be paid; `PayoutAsync` checks this same
    /// rule again before opening the form.
    /// </summary>
    public bool CanPayout => Dto.Due > 0;

    /// <summary>Le montant à reverser se lit d'un coup d'œil.</summary>
    public string DueBrushKey => Dto.Due > 0 ? "GreenBrush" : "GrayBrush";

    /// <summary>
    /// An owner with no recorded movement shows an empty cell rather than a placeholder date.
    /// </summary>
    public string LastMovementText => Dto.LastMovement is { } last
        ? last.ToString("dd/MM/yyyy", LanguageLocalizer.Instance.Culture)
        : string.Empty;
}

/// <summary>
/// Les comptes-propriétaires : ce qui leur revient après les frais de
/// gérance, et le versement.
/// </summary>
public class OwnerPayoutsViewModel : PagedListViewModelBase, IRoutableViewModel
{
    private readonly IOwnerAccountService _accounts;
    private readonly IOwnerStatementDocumentService _statements;

    /// <summary>
    /// Ordre par défaut : les dus les plus élevés d'abord.
    /// </summary>
    private static readonly SortKeyMap<OwnerBalanceDto> Order =
        SortKeyMap<OwnerBalanceDto>.KeyedBy("OwnerDue", owner => owner.OwnerId)
            .DescendingByDefault()
            .Add("OwnerDue", owner => owner.Due)
            .Add("PropertyOwner", owner => owner.OwnerName)
            .Add("OwnerCollected", owner => owner.Collected)
            .Add("OwnerFees", owner => owner.Fees)
            .Add("OwnerPaidOut", owner => owner.PaidOut);

    /// <summary>
    /// The full, unpaged balance list; `Slice` and the total due both read it, and only `LoadAsync`
    /// replaces it.
    /// </summary>
    private List<OwnerBalanceDto> _all = [];

    public OwnerPayoutsViewModel(
        IOwnerAccountService accounts,
        IOwnerStatementDocumentService statements,
        IScreen? screen = null)
    {
        _accounts = accounts;
        _statements = statements;
        HostScreen = screen;

        // The range defaults to the current month: adding one month to the 1st and stepping back
        // one day lands on that month's last day, whatever its length.
        var today = DateTime.Today;
        From = new DateTime(today.Year, today.Month, 1);
        To = From.Value.AddMonths(1).AddDays(-1);

        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        PayoutCommand = ReactiveCommand.CreateFromTask<OwnerBalanceRow>(PayoutAsync);
        StatementCommand = ReactiveCommand.CreateFromTask<OwnerBalanceRow>(StatementAsync);

        // Paging state and columns are set before `BeginLoading` is called.
        CurrentPage = 1;
        Columns = DeclareColumns();
        BeginLoading();
    }

    public IScreen? HostScreen { get; }

    /// <summary>
    /// A new random five-character segment is produced on each read.
    /// </summary>
    public string UrlPathSegment => Guid.NewGuid().ToString()[..5];

    [Reactive] public DateTime? From { get; set; }
    [Reactive] public DateTime? To { get; set; }

    protected override Task OnLoadAsync() => LoadAsync();

    /// <summary>La page se tire du solde déjà chargé — pas de requête.</summary>
    protected override Task LoadPageAsync()
    {
        // Page changes only re-slice `_all`, so they show balances as of the last `LoadAsync`.
        Slice();
        return Task.CompletedTask;
    }

    [Reactive] public ObservableCollection<OwnerBalanceRow> Owners { get; set; } = [];
    [Reactive] public string TotalDueText { get; set; } = string.Empty;

    [Reactive] public string ErrorMessage { get; set; } = string.Empty;
    public bool HasError => !string.IsNullOrWhiteSpace(ErrorMessage);
    /// <summary>
    /// `HasError` and `HasOwners` are computed, so they are raised by hand in `Raise`.
    /// </summary>
    public bool HasOwners => Owners.Count > 0;

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<OwnerBalanceRow, Unit> PayoutCommand { get; }
    public ReactiveCommand<OwnerBalanceRow, Unit> StatementCommand { get; }

    private async Task LoadAsync()
    {
        ClearLoadError();
        try
        {
            ErrorMessage = string.Empty;
            // If this call throws, `_all` keeps the previous balances.
            _all = await _accounts.GetBalancesAsync();
            Slice();
            // The total sums every owner, not only those on the current page.
            TotalDueText = Money.Exact(_all.Sum(owner => owner.Due));
            Raise();
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Chargement des reversements de gérance");
            // The exception message serves as the localization key.
            ErrorMessage = LanguageLocalizer.Instance[ex.Message];
            Raise();
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }
    }

    private static ListColumnSet DeclareColumns() => new("OwnerPayouts", "OwnerDue", true,
        new ColumnOption("PropertyOwner", "PropertyOwner", visible: true, required: true),
        new ColumnOption("OwnerCollected", "OwnerCollected", visible: true),
        new ColumnOption("OwnerFees", "OwnerFees", visible: true),
        new ColumnOption("OwnerPaidOut", "OwnerPaidOut", visible: true),
        new ColumnOption("OwnerDue", "OwnerDue", visible: true));

    private void Slice()
    {
        var filtered = Order.Apply(_all, CurrentSort).ToList();
        // If the list shrank below the current page, for example a skip of 20 with only 15 owners
        // left, paging returns to page 1 instead of showing an empty page.
        if (CurrentPage > 1 && PageSkipCount >= filtered.Count)
        {
            CurrentPage = 1;
        }

        var page = filtered.Skip(PageSkipCount).Take(PageSize).ToList();
        // Replacing the collection, rather than editing it, raises the `Owners` change through the
        // reactive property.
        Owners = [.. page.Select(owner => new OwnerBalanceRow(owner))];
        UpdatePagingTotals(filtered.Count, page.Count);
    }

    private void Raise()
    {
        this.RaisePropertyChanged(nameof(HasError));
        this.RaisePropertyChanged(nameof(HasOwners));
    }

    /// <summary>
    /// Reverse ce qui est dû à un propriétaire ; la liste est rechargée
    /// une fois le versement enregistré.
    /// </summary>
    private async Task PayoutAsync(OwnerBalanceRow row)
    {
        if (row == null || !row.CanPayout)
        {
            return;
        }

        // `row.Dto` is passed to the created form and fills its `OwnerBalanceDto` constructor
        // parameter.
        var model = (PayoutOwnerViewModel)ApplicationServiceProvider.CreateInstance(
            typeof(PayoutOwnerViewModel), row.Dto);

        var paid = await SlidingContentService.Instance.OpenSlidingContentAsync<PayoutOwnerViewModel>(model, false, false, true, true);
        // The form closes with itself after a saved payout and with null on cancel, so a non-null
        // result means money was recorded.
        if (paid != null)
        {
            // The reload refreshes the balances, the page and the total due after the payout.
            await LoadAsync();
        }
    }

    /// <summary>
    /// Le relevé du propriétaire sur la période de la liste — le mois en
    /// cours à défaut de dates.
    /// </summary>
    private async Task StatementAsync(OwnerBalanceRow row)
    {
        if (row == null)
        {
            return;
        }

        try
        {
            var today = DateTime.Today;
            // The UI may clear either date; an empty `To` falls back to the last day of `From`'s
            // month.
            var from = From ?? new DateTime(today.Year, today.Month, 1);
            var to = To ?? from.AddMonths(1).AddDays(-1);

            await _statements.OpenAsync(row.Dto.OwnerId, from, to);
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Ouverture du relevé de gérance");
            // Errors here set the message but, unlike `LoadAsync`, do not call `DisplayLoadError`.
            ErrorMessage = LanguageLocalizer.Instance[ex.Message];
            Raise();
        }
    }
}
