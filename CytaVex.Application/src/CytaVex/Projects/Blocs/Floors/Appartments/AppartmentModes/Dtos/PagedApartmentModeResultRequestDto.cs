/*
 * Paging request for apartment-mode lists, adding optional search text.
 */
using Abp.Application.Services.Dto;

namespace cytaVex.Projects.Blocs.Floors.Appartments.AppartmentModes.Dtos
{
    public class PagedApartmentModeResultRequestDto : PagedResultRequestDto
    {
        public string? Keyword { get; set; }
    }
}
