/*
 * Paging request for floors with an optional keyword.
 */
using Abp.Application.Services.Dto;

namespace cytaVex.Projects.Blocs.Floors.Dtos;

public class PagedFloorResultRequestDto : PagedResultRequestDto
{
    public string Keyword { get; set; }

}
