using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Authorization;
using CytaVex.Domain;

namespace CytaVex.Validations;

public interface IValidationService
{
    /// <summary>
    /// Applies a commercial act now, or records it for approval when its
    /// threshold is reached. <paramref name="execute"/> runs only once approved.
    /// </summary>
    Task<ValidationOutcome> SubmitOrExecuteAsync(ValidationActType act, decimal value,
        string summary, Guid? entityId, Func<Task> execute);

    /// <summary>The id of the request still awaiting a decision for this act, if any.</summary>
    Task<Guid?> FindPendingAsync(ValidationActType act, Guid entityId);

    /// <summary>
    /// Every request recorded for this act on this entity, most recent first, any
    /// status.
    /// </summary>
    Task<List<ValidationRequestDto>> GetForEntityAsync(ValidationActType act, Guid entityId);

    /// <summary>
    /// Reason is optional when approving but required by RejectAsync.
    /// </summary>
    Task ApproveAsync(Guid requestId, string? reason = null);
    /// <summary>
    /// Rejection is final; a rejected request cannot later be approved.
    /// </summary>
    Task RejectAsync(Guid requestId, string reason);

    /// <summary>Pending requests the current user is allowed to decide on.</summary>
    Task<List<ValidationRequest>> GetPendingForCurrentUserAsync();

    /// <summary>Number of pending requests the current user is allowed to decide on.</summary>
    Task<int> GetPendingCountForCurrentUserAsync();

    /// <summary>Requests submitted by the current user, most recent first.</summary>
    Task<List<ValidationRequest>> GetMineAsync();

    /// <summary>One page of <see cref="GetMineAsync"/>, with its total.</summary>
    Task<PagedResultDto<ValidationRequest>> GetMinePagedAsync(int skipCount, int maxResultCount);

    /// <summary>Requests the current user submitted that have been decided at or after <paramref name="since"/>.</summary>
    Task<List<ValidationRequest>> GetMineDecidedSinceAsync(DateTime since);

    /// <summary>
    /// The validation policy, one entry per known act.
    /// </summary>
    Task<List<ValidationRule>> GetRulesAsync();

    /// <summary>
    /// Replaces the policy of one act.
    /// </summary>
    [RequiresPermission("Permissions.Settings.ApprovalsTitle.Update")]
    Task SaveRuleAsync(ValidationActType act, decimal threshold, bool alwaysRequired,
        long approverRoleId, bool isEnabled);

    /// <summary>
    /// Requests the current user has decided on, most recent first.
    /// </summary>
    Task<List<ValidationRequest>> GetDecidedByMeAsync();

    /// <summary>
    /// One page of <see cref="GetDecidedByMeAsync"/>, with its total.
    /// </summary>
    Task<PagedResultDto<ValidationRequest>> GetDecidedByMePagedAsync(int skipCount, int maxResultCount);

    /// <summary>
    /// Decides several requests as one act.
    /// </summary>
    Task ApproveBatchAsync(IReadOnlyList<Guid> requestIds, string? reason = null);
    /// <summary>
    /// Every id is decided as one act under the same reason, so one reason covers them all.
    /// </summary>
    Task RejectBatchAsync(IReadOnlyList<Guid> requestIds, string reason);
}
