namespace CytaVex.Domain;

/// <summary>
/// Asks for one page of a list: skip SkipCount rows, then take at most MaxResultCount.
/// </summary>
public class PagedInputDto
{
    public int MaxResultCount { get; set; } = 10;
    public int SkipCount { get; set; }
}
