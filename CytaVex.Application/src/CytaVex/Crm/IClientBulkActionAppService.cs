/*
 * Declares actions that apply to a list of client ids at once, each returning one
 * BulkActionResultDto for the whole batch.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaVex.Clients;

namespace CytaVex.Crm;

public interface IClientBulkActionAppService
{
    /// <summary>
    /// The signature accepts a null userId.
    /// </summary>
    Task<BulkActionResultDto> AssignOwnerAsync(IReadOnlyList<Guid> clientIds, long? userId);

    Task<BulkActionResultDto> AddTagAsync(IReadOnlyList<Guid> clientIds, Guid tagId);

    Task<BulkActionResultDto> RemoveTagAsync(IReadOnlyList<Guid> clientIds, Guid tagId);

    Task<BulkActionResultDto> SetStatusAsync(IReadOnlyList<Guid> clientIds, ClientStatus status);

    /// <summary>
    /// assignedToUserId defaults to null and priority defaults to Normal when they are left out.
    /// </summary>
    Task<BulkActionResultDto> CreateFollowUpAsync(IReadOnlyList<Guid> clientIds, DateTime dueDate, string note, long? assignedToUserId = null, FollowUpPriority priority = FollowUpPriority.Normal);
}
