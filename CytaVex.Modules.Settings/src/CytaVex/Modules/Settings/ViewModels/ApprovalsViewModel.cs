/*
 * Builds an approver's screen from a validation service. Pending requests for the current user are
 * grouped by act type into rows, and each row can be approved or rejected alone, or checked and
 * decided in a batch. Past decisions are loaded page by page as history. Requester ids are
 * resolved to names from the full user list on every load. Each successful decision and each
 * opened entity detail ends by reloading both lists, so the screen is rebuilt from the service
 * after every change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using Splat;
using CytaVex.Domain;
using CytaVex.Modularity;
using CytaVex.Validations;
using CytaVex.Users;
using CytaVex.Users.Dto;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Settings.ViewModels;

/// <summary>Une ligne du lot — un acte de la file "À valider" de l'approbateur.</summary>
public class ApprovalRow : ReactiveObject
{
    public required ValidationRequest Request { get; init; }
    public required string RequesterName { get; init; }
    public string Summary => Request.Summary;
    public string ValueText => Money.Exact(Request.Value);
    public string ThresholdText => Money.Exact(Request.ThresholdAtSubmission);

    /// <summary>De combien la soumission dépasse le palier.</summary>
    public string GapText
    {
        get
        {
            // For example, a value of 1200 against a threshold of 1000 gives a gap of 200, shown
            // as "+" followed by Money.Exact(200). A gap of zero or below gets no plus sign, so
            // any sign it shows comes from Money.Exact's own formatting.
            var gap = Request.Value - Request.ThresholdAtSubmission;
            return (gap > 0 ? "+" : string.Empty) + Money.Exact(gap);
        }
    }

    public string DateText => Request.CreationTime.ToString("dd MMM yyyy", LanguageLocalizer.Instance.Culture);
    /// <summary>
    /// Computed against the current local time on every read rather than stored, so the same row
    /// can become overdue while the screen stays open.
    /// </summary>
    public bool IsOverdue => ValidationService.IsOverdue(Request, DateTime.Now);

    /// <summary>
    /// IsSelected is what Selected(group) filters on for the batch commands. InlineReason feeds
    /// only the single-row Approve and Reject commands, where a whitespace-only reason is sent as
    /// no reason.
    /// </summary>
    [Reactive] public bool IsSelected { get; set; }
    [Reactive] public string InlineReason { get; set; } = string.Empty;
}

/// <summary>Les soumissions en attente, regroupées par acte — la file d'un approbateur.</summary>
public class ApprovalGroup
{
    public required ValidationActType ActType { get; init; }
    public required List<ApprovalRow> Rows { get; init; }
    /// <summary>
    /// The resource key is built from the enum name, e.g. "ValidationAct_Invoice" for the Invoice
    /// act.
    /// </summary>
    public string TypeLabel => LanguageLocalizer.Instance["ValidationAct_" + ActType];
    public int Count => Rows.Count;
}

/// <summary>Une décision derrière soi — l'historique des validations déjà passées.</summary>
public class DecidedRow
{
    public required ValidationRequest Request { get; init; }

    /// <summary>Le demandeur, résolu à l'affichage comme pour la file "En attente".</summary>
    public required string RequesterName { get; init; }

    public string Summary => Request.Summary;
    public string TypeLabel => LanguageLocalizer.Instance["ValidationAct_" + Request.ActType];

    /// <summary>Approuvé ou rejeté — pour la couleur de la pastille.</summary>
    public bool IsApproved => Request.Status == ValidationStatus.Approved;
    public string StatusLabel => LanguageLocalizer.Instance[$"ValidationStatus_{Request.Status}"];
    public string? Reason => Request.DecisionReason;
    public bool HasReason => !string.IsNullOrEmpty(Request.DecisionReason);

    /// <summary>
    /// A request with no DecidedAt falls back to its CreationTime, so the history always shows a
    /// date.
    /// </summary>
    public string DecidedAtText => (Request.DecidedAt ?? Request.CreationTime)
        .ToString("dd MMM yyyy HH:mm", LanguageLocalizer.Instance.Culture);
}

public class ApprovalsViewModel : PagedListViewModelBase, IRoutableViewModel
{
    public ApprovalsViewModel(IValidationService validations, IUserAppService users, IScreen? screen = null)
    {
        _validations = validations;
        _users = users;
        HostScreen = screen;

        RefreshCommand = ReactiveCommand.CreateFromTask(LoadAsync);
        // A null row becomes an empty list, which DecideAsync turns into a no-op after clearing
        // the error.
        ApproveCommand = ReactiveCommand.CreateFromTask<ApprovalRow>(row => DecideAsync(row is not null ? [row] : [], true,
            string.IsNullOrWhiteSpace(row?.InlineReason) ? null : row.InlineReason));
        RejectCommand = ReactiveCommand.CreateFromTask<ApprovalRow>(row => DecideAsync(row is not null ? [row] : [], false,
            string.IsNullOrWhiteSpace(row?.InlineReason) ? null : row.InlineReason));
        // A batch approval sends no reason. A batch rejection sends BatchReason as typed, which
        // may be an empty string.
        ApproveSelectionCommand = ReactiveCommand.CreateFromTask<ApprovalGroup>(group => DecideAsync(Selected(group), true, null));
        RejectSelectionCommand = ReactiveCommand.CreateFromTask<ApprovalGroup>(group => DecideAsync(Selected(group), false, BatchReason));
        OpenTargetCommand = ReactiveCommand.CreateFromTask<ApprovalRow>(OpenTargetAsync);
        BeginLoading();
    }

    private readonly IValidationService _validations;
    private readonly IUserAppService _users;

    /// <summary>
    /// L'entité métier derrière chaque acte — pour y ramener l'approbateur d'un clic.
    /// Settings ne référence pas Finance: il parle à l'entité par son slug, via <see cref="IEntityUi"/>.
    /// </summary>
    public static readonly IReadOnlyDictionary<ValidationActType, string> EntityKinds =
        new Dictionary<ValidationActType, string>
        {
            [ValidationActType.Quote] = "quote",
            [ValidationActType.PurchaseOrder] = "purchase-order",
            [ValidationActType.WorkSituation] = "work-situation",
            [ValidationActType.Invoice] = "invoice",
            [ValidationActType.SupplierPayment] = "supplier-payment",
            [ValidationActType.ReservationOption] = "reservation-option",
            [ValidationActType.Lease] = "lease",
            [ValidationActType.Campaign] = "campaign",
            [ValidationActType.Commission] = "commission",
            [ValidationActType.Leave] = "leave",
            [ValidationActType.Expense] = "expense",
        };

    public IScreen? HostScreen { get; }
    public string? UrlPathSegment => Guid.NewGuid().ToString()[..5];

    [Reactive] public ObservableCollection<ApprovalGroup> Groups { get; set; } = [];
    /// <summary>
    /// This is a plain computed property, so LoadAsync raises its change explicitly after replacing
    /// Groups.
    /// </summary>
    public bool HasPending => Groups.Count > 0;
    [Reactive] public ObservableCollection<DecidedRow> Decided { get; set; } = [];
    public bool HasDecided => Decided.Count > 0;
    /// <summary>The history tab's name for <see cref="HasDecided"/>: its empty message shows without a decision.</summary>
    public bool HasAnyResult => HasDecided;
    [Reactive] public string BatchReason { get; set; } = string.Empty;
    [Reactive] public string Error { get; set; } = string.Empty;
    public bool HasError => !string.IsNullOrEmpty(Error);

    public ReactiveCommand<Unit, Unit> RefreshCommand { get; }
    public ReactiveCommand<ApprovalRow, Unit> ApproveCommand { get; }
    public ReactiveCommand<ApprovalRow, Unit> RejectCommand { get; }
    public ReactiveCommand<ApprovalGroup, Unit> ApproveSelectionCommand { get; }
    public ReactiveCommand<ApprovalGroup, Unit> RejectSelectionCommand { get; }

    /// <summary>Ouvre l'entité derrière la validation, en un clic.</summary>
    public ReactiveCommand<ApprovalRow, Unit> OpenTargetCommand { get; }

    protected override Task OnLoadAsync() => LoadAsync();

    /// <summary>La pagination ne porte que l'historique des décisions ; les actes en attente restent hors pagination, ils doivent tous remonter sous les yeux de l'approbateur.</summary>
    protected override Task LoadPageAsync() => LoadDecidedAsync();

    /// <summary>
    /// Only checked rows of the given group are returned. A null group yields an empty list rather
    /// than null.
    /// </summary>
    private static List<ApprovalRow> Selected(ApprovalGroup? group) =>
        group?.Rows.Where(r => r.IsSelected).ToList() ?? [];

    private async Task LoadAsync()
    {
        ClearLoadError();
        try
        {
            Loaded();
            var users = await _users.GetAllUsers();
            // Searches the whole user list for each request. An unknown id such as 42 is shown as
            // "#42".
            string NameOf(long id) => users.FirstOrDefault(u => u.Id == id)?.FullName ?? $"#{id}";

            var pending = await _validations.GetPendingForCurrentUserAsync();
            // LINQ GroupBy keeps act types in the order they first appear in the pending list.
            // Rows keep the service's order within each group.
            Groups = new ObservableCollection<ApprovalGroup>(
                pending.GroupBy(r => r.ActType)
                       .Select(g => new ApprovalGroup
                       {
                           ActType = g.Key,
                           Rows = g.Select(request => new ApprovalRow
                           {
                               Request = request,
                               RequesterName = NameOf(request.RequesterUserId)
                           }).ToList()
                       }));

            // LoadDecidedAsync catches and logs its own failures, so a history error never reaches
            // the load-error display of the pending queue.
            await LoadDecidedAsync();
            this.RaisePropertyChanged(nameof(HasPending));
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Chargement de la file À valider");
            // The exception message is used as a localization key, so the text shown depends on
            // whether that message exists as a resource.
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }
        // Runs both after success and after a caught failure.
        Loaded(true);
    }

    /// <summary>L'historique des décisions, page par page — la façon de revoir ce qu'on a déjà tranché.</summary>
    private async Task LoadDecidedAsync()
    {
        try
        {
            var users = await _users.GetAllUsers();
            // PageSkipCount and PageSize come from the paging base class, so the same call serves
            // the first load and every page change.
            var page = await _validations.GetDecidedByMePagedAsync(PageSkipCount, PageSize);
            Decided = new ObservableCollection<DecidedRow>(page.Items.Select(request => new DecidedRow
            {
                Request = request,
                RequesterName = users.FirstOrDefault(u => u.Id == request.RequesterUserId)?.FullName
                    ?? $"#{request.RequesterUserId}"
            }));
            // Passes both the server's total and the number of rows on this page.
            UpdatePagingTotals(page.TotalCount, Decided.Count);
            this.RaisePropertyChanged(nameof(HasDecided));
            this.RaisePropertyChanged(nameof(HasAnyResult));
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Chargement de l'historique des décisions");
        }
    }

    private async Task DecideAsync(IReadOnlyList<ApprovalRow> rows, bool approve, string? reason)
    {
        // The error is cleared before the empty check, so even an empty selection removes a
        // previous error.
        Error = string.Empty;
        this.RaisePropertyChanged(nameof(HasError));
        if (rows.Count == 0) return;
        try
        {
            var ids = rows.Select(r => r.Request.Id).ToList();
            if (approve)
                await _validations.ApproveBatchAsync(ids, reason);
            else
                await _validations.RejectBatchAsync(ids, reason ?? string.Empty);
            // Cleared after any successful decision, including single-row ones and approvals.
            BatchReason = string.Empty;
            // The reload builds new ApprovalRow objects, so checked boxes and inline reasons are
            // reset.
            await LoadAsync();
        }
        catch (Exception ex)
        {
            // On failure there is no reload, so the selection and BatchReason stay in place for
            // another attempt.
            Error = ex.Message;
            this.RaisePropertyChanged(nameof(HasError));
        }
    }

    /// <summary>Ouvre l'entité derrière l'acte, puis recharge la file.</summary>
    private async Task OpenTargetAsync(ApprovalRow? row)
    {
        // Requests without an EntityId return silently, with no detail opened and no reload.
        if (row?.Request.EntityId is not { } entityId) return;
        if (!EntityKinds.TryGetValue(row.Request.ActType, out var kind)) return;

        // Resolved from the service provider on every call, not held in a field.
        var entityUi = ApplicationServiceProvider.ResolveService<IEntityUi>();
        // When the UI cannot open this kind, the method returns before any detail opens or reload
        // happens.
        if (!entityUi.CanOpen(kind)) return;

        await entityUi.OpenDetailAsync(new EntityRef(kind, entityId));
        // Le détail a pu changer le statut — on recharge la file.
        await LoadAsync();
    }
}
