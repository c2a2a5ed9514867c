using CytaVex.Domain;
using CytaVex.Lists;

namespace CytaVex.Clients.Dtos;

/// <summary>
/// Paged client query; each nullable filter applies only when set.
/// </summary>
public class PagedClientResultRequestDto : PagedInputDto, ISortedRequest
{
    public string? Keyword { get; set; }

    public string? SortKey { get; set; }

    public bool SortDescending { get; set; }

    /// <summary>Assigned salesperson (the owning user of the client).</summary>
    public long? AssignedToUserId { get; set; }

    public Guid? GroupId { get; set; }

    public Guid? ProfessionId { get; set; }

    /// <summary>
    /// Single tag filter, while clients store their tags as one string.
    /// </summary>
    public Guid? TagId { get; set; }

    /// <summary>Filter by pipeline stage.</summary>
    public ClientStatus? Status { get; set; }

    /// <summary>True matches clients whose follow-up date is in the past.</summary>
    public bool OnlyOverdueFollowUps { get; set; }
}
