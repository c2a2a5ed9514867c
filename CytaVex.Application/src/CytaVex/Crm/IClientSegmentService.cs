using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaVex.Crm;

/// <summary>Saved segments — named filters for the clients list.</summary>
public interface IClientSegmentService
{
    Task<List<ClientSegmentDto>> GetAllAsync();

    Task<ClientSegmentDto> GetAsync(Guid id);

    /// <summary>
    /// One call both creates and updates a segment.
    /// </summary>
    Task<ClientSegmentDto> SaveAsync(SaveClientSegmentDto input);

    Task DeleteAsync(Guid id);
}
