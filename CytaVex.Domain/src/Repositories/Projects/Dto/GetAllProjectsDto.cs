/*
 * Defines the row returned for each project in a paged project list, and the input that filters
 * that list by keyword and draft flag and sorts it by a key and direction.
 */
using CytaVex.Dtos;
using CytaVex.Enums;
using CytaVex.Lists;

namespace CytaVex.Repositories.Projects.Dto;

public class GetAllProjectsDto
{
    public Guid Id { get; set; }
    public string? Name { get; set; }
    public string? Address { get; set; }
    public string? Description { get; set; }
    public int BlocksQty { get; set; }

    public double Progress { get; set; } = new Random().Next(minValue: 10, maxValue: 100);
    public decimal? TotalCost { get; set; }
    public decimal? OverAllTotal { get; set; }
    public bool IsDraft { get; set; }
    public ProjectStatus CurrentProjectStatus { get; set; }
    public DateTime ProjectDate { get; set; }
}

public class GetAllProjectsInputDto : PagedAndSortedInputDto, ISortedRequest
{
    public string? Keyword { get; set; }

    /// <summary>
    /// Nullable, so a request can leave the draft filter unset instead of forcing true or false.
    /// </summary>
    public bool? IsDraft { get; set; }

    public string? SortKey { get; set; }

    public bool SortDescending { get; set; }
}
