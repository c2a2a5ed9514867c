/*
 * Paging request for parkings that adds a free-text Keyword to ABP's skip-and-take paging.
 */
using Abp.Application.Services.Dto;

namespace cytaVex.Projects.Parkings.Dtos;

public class PagedParkingResultRequestDto : PagedResultRequestDto
{
    public string Keyword { get; set; }
}
