/*
 * Declares finding groups of duplicate clients and merging one client into the one that is kept.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Crm;

public interface IClientDuplicateAppService
{
    Task<List<DuplicateGroupDto>> FindDuplicatesAsync();

    Task MergeAsync(Guid keepId, Guid duplicateId);
}
