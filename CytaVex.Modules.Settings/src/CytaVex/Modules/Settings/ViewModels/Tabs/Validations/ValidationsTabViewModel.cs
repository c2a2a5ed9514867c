/*
 * Gathers three lists for the approvals screen from IValidationService: requests waiting for the
 * current user, one editable rule per ValidationActType, and the user's own requests, paged
 * through PagedListViewModelBase. OnLoadAsync fills them in a fixed order. Approving or rejecting
 * removes the decided row locally, and saving rules writes each row separately and then reloads
 * them.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Roles;
using CytaVex.Roles.Dto;
using CytaVex.Users;
using CytaVex.Validations;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.Validations;

/// <summary>A request waiting for the current user's decision, with the reason typed beside it.</summary>
public class PendingRequestRowViewModel : ReactiveObject
{
    public required ValidationRequest Request { get; init; }
    public required string RequesterName { get; init; }
    public string Summary => Request.Summary;
    public DateTime CreationTime => Request.CreationTime;
    /// <summary>
    /// Worked out against the local clock on each read, so the value can change without the row
    /// changing.
    /// </summary>
    public bool IsOverdue => ValidationService.IsOverdue(Request, DateTime.Now);
    [Reactive] public string Reason { get; set; } = string.Empty;
}

/// <summary>One act's rule as the grid edits it; an act with no stored rule starts disabled.</summary>
public class ValidationRuleRowViewModel : ReactiveObject
{
    public required ValidationActType ActType { get; init; }
    /// <summary>
    /// The label's localization key is "ValidationAct_" followed by the enum member's name.
    /// </summary>
    public string ActLabel => LanguageLocalizer.Instance["ValidationAct_" + ActType];
    [Reactive] public bool IsEnabled { get; set; }
    [Reactive] public decimal Threshold { get; set; }
    [Reactive] public bool AlwaysRequired { get; set; }
    [Reactive] public RoleDto? SelectedRole { get; set; }
}

/// <summary>A request the current user submitted, and where it stands.</summary>
public class MyRequestRowViewModel
{
    public required ValidationRequest Request { get; init; }
    public string Summary => Request.Summary;
    public DateTime CreationTime => Request.CreationTime;
    public string StatusLabel => LanguageLocalizer.Instance[$"ValidationStatus_{Request.Status}"];
    /// <summary>
    /// An empty stored reason becomes null, so the view can treat it as absent.
    /// </summary>
    public string? DecisionReason => string.IsNullOrEmpty(Request.DecisionReason) ? null : Request.DecisionReason;
}

/// <summary>
/// The approvals section of the settings: the requests waiting for me, the company's approval
/// rules per act, and my own requests page by page.
/// </summary>
public class ValidationsTabViewModel : PagedListViewModelBase
{
    private readonly IValidationService _validations;
    private readonly IUserAppService _users;
    private readonly IRoleAppService _roles;

    public ValidationsTabViewModel(IValidationService validations, IUserAppService users, IRoleAppService roles)
    {
        _validations = validations;
        _users = users;
        _roles = roles;
        ApproveCommand = ReactiveCommand.CreateFromTask<PendingRequestRowViewModel>(row => DecideAsync(row, true));
        RejectCommand = ReactiveCommand.CreateFromTask<PendingRequestRowViewModel>(row => DecideAsync(row, false));
        SaveRulesCommand = ReactiveCommand.CreateFromTask(SaveRulesAsync);
        BeginLoading();
    }

    [Reactive] public ObservableCollection<PendingRequestRowViewModel> Pending { get; set; } = [];
    [Reactive] public ObservableCollection<ValidationRuleRowViewModel> Rules { get; set; } = [];
    [Reactive] public ObservableCollection<MyRequestRowViewModel> Mine { get; set; } = [];
    [Reactive] public List<RoleDto> AvailableRoles { get; set; } = [];
    public bool HasMine => Mine.Count > 0;

    public ReactiveCommand<PendingRequestRowViewModel, Unit> ApproveCommand { get; }
    public ReactiveCommand<PendingRequestRowViewModel, Unit> RejectCommand { get; }
    public ReactiveCommand<Unit, Unit> SaveRulesCommand { get; }

    protected override async Task OnLoadAsync()
    {
        Loaded(false);
        ClearLoadError();
        try
        {
            // Roles are loaded first because LoadRulesAsync looks up each rule's approver among
            // AvailableRoles.
            AvailableRoles = await _roles.GetAllRolesWithBasicDetails();
            await LoadPendingAsync();
            await LoadRulesAsync();
            await LoadPageAsync();
        }
        catch (Exception ex)
        {
            // The first failing step stops the rest; the exception is logged and its message shown
            // as a localization key.
            AppLog.Error(ex, "Chargement des validations");
            DisplayLoadError(LanguageLocalizer.Instance[ex.Message]);
        }
        Loaded(true);
    }

    protected override async Task LoadPageAsync()
    {
        // PageSkipCount and PageSize come from the paging base class.
        var page = await _validations.GetMinePagedAsync(PageSkipCount, PageSize);
        Mine = new ObservableCollection<MyRequestRowViewModel>(page.Items.Select(request => new MyRequestRowViewModel { Request = request }));
        // The base class gets both the overall total and the number of items on this page.
        UpdatePagingTotals(page.TotalCount, Mine.Count);
        this.RaisePropertyChanged(nameof(HasMine));
    }

    private async Task LoadPendingAsync()
    {
        var requests = await _validations.GetPendingForCurrentUserAsync();
        var names = new Dictionary<long, string>();
        // Each requester is looked up once; example: requests from users 5, 5 and 9 make two
        // calls.
        foreach (var id in requests.Select(r => r.RequesterUserId).Distinct())
        {
            try
            {
                names[id] = (await _users.GetAsync(id))?.FullName ?? string.Empty;
            }
            catch (Exception)
            {
                // A failed lookup leaves an empty name, as a user that comes back null does,
                // instead of stopping the load.
                names[id] = string.Empty;
            }
        }
        // Every requester id got an entry above, so the names lookup always finds one.
        Pending = new ObservableCollection<PendingRequestRowViewModel>(requests.Select(request => new PendingRequestRowViewModel
        {
            Request = request,
            RequesterName = names[request.RequesterUserId]
        }));
    }

    /// <summary>One row per act; the stored rule, when there is one, fills it.</summary>
    private async Task LoadRulesAsync()
    {
        var stored = await _validations.GetRulesAsync();
        // Distinct drops the repeats that enum members sharing one value would produce.
        Rules = new ObservableCollection<ValidationRuleRowViewModel>(Enum.GetValues<ValidationActType>().Distinct().Select(act =>
        {
            // If several stored rules share an act, the first one fills the row.
            var rule = stored.FirstOrDefault(r => r.ActType == act);
            // A missing rule, or an approver role not in AvailableRoles, leaves SelectedRole null.
            return new ValidationRuleRowViewModel
            {
                ActType = act,
                IsEnabled = rule?.IsEnabled ?? false,
                Threshold = rule?.Threshold ?? 0m,
                AlwaysRequired = rule?.AlwaysRequired ?? false,
                SelectedRole = AvailableRoles.FirstOrDefault(role => role.Id == rule?.ApproverRoleId)
            };
        }));
    }

    /// <summary>An active rule needs an approver role; rows without one are not saved.</summary>
    private async Task SaveRulesAsync()
    {
        try
        {
            foreach (var row in Rules)
            {
                // A disabled row without a role is skipped. An enabled one stops the loop with an
                // error, and the rows before it have already been saved.
                if (row.SelectedRole is null)
                {
                    if (row.IsEnabled)
                    {
                        DisplayError(LanguageLocalizer.Instance["ValidationRuleNeedsApprover"]);
                        return;
                    }
                    continue;
                }
                // Each row is saved with its own call, disabled rows that have a role included.
                await _validations.SaveRuleAsync(row.ActType, row.Threshold, row.AlwaysRequired, row.SelectedRole.Id, row.IsEnabled);
            }
            // Reloading shows the rules as stored; it is reached only when every row was handled.
            await LoadRulesAsync();
        }
        catch (Exception ex)
        {
            DisplayError(LanguageLocalizer.Instance[ex.Message]);
        }
    }

    /// <summary>A blank reason is sent as none; the request leaves the list once decided.</summary>
    private async Task DecideAsync(PendingRequestRowViewModel row, bool approve)
    {
        if (row is null) return;
        // Example: a reason of "  ok " is sent as "ok", and one of spaces only as null.
        var reason = string.IsNullOrWhiteSpace(row.Reason) ? null : row.Reason.Trim();
        try
        {
            if (approve)
            {
                await _validations.ApproveAsync(row.Request.Id, reason);
            }
            else
            {
                // The service refuses a rejection without a reason.
                await _validations.RejectAsync(row.Request.Id, reason);
            }
            // The row is removed only after the service call succeeds; the list is not reloaded.
            Pending.Remove(row);
        }
        catch (Exception ex)
        {
            // On failure the row stays in the list with its typed reason.
            DisplayError(LanguageLocalizer.Instance[ex.Message]);
        }
    }
}
