using System.Collections.Generic;

namespace CytaVex.Roles.Dto;

/// <summary>
/// A whole list, unpaged.
/// </summary>
public class ListResultDto<T>
{
    public List<T> Items { get; set; } = [];

    public ListResultDto()
    {
    }

    public ListResultDto(List<T> items)
    {
        Items = items;
    }
}
