using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Crm;

/// <summary>
/// Combined client and supplier segmentation: a segment's filter selects people across both
/// registries, and the membership it produces is one list of people wherever they are kept.
/// </summary>
public interface ICrmSegmentationAppService
{
    /// <summary>
    /// Returns at most maxResults members, 500 by default; CountAsync gives the full total.
    /// </summary>
    Task<List<SegmentMemberDto>> QueryAsync(SegmentFilterDto filter, int maxResults = 500);

    Task<int> CountAsync(SegmentFilterDto filter);

    /// <summary>
    /// Tag syncing is split by registry, one call for clients and one for suppliers.
    /// </summary>
    Task SyncClientTagsAsync(Guid clientId);

    /// <summary>The party tag sync for a supplier.</summary>
    Task SyncSupplierTagsAsync(Guid supplierId);
}
