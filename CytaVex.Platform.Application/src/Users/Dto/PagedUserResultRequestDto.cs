using CytaVex.Domain;
using CytaVex.Lists;

namespace CytaVex.Users.Dto;

/// <summary>
/// A page of users, filtered by keyword and activity, in the grid's sort.
/// </summary>
public class PagedUserResultRequestDto : PagedInputDto, ISortedRequest
{
    public string Keyword { get; set; }
    public bool? IsActive { get; set; }
    public string SortKey { get; set; }
    public bool SortDescending { get; set; }
}
