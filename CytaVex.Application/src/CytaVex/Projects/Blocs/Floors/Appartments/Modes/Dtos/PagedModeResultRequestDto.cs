/*
 * Paging request for modes with an optional keyword filter.
 */
using Abp.Application.Services.Dto;

namespace cytaVex.Projects.Blocs.Floors.Appartments.Modes.Dtos
{
    public class PagedModeResultRequestDto : PagedResultRequestDto
    {
        public string? Keyword { get; set; }
    }
}
