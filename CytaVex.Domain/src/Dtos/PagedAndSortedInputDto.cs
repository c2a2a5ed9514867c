using CytaVex.Domain;

namespace CytaVex.Dtos;

/// <summary>
/// A page request that also names its sort, as "Property" or "Property desc".
/// </summary>
public class PagedAndSortedInputDto : PagedInputDto
{
    public string Sorting { get; set; }
}
