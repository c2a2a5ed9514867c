/*
 * Adds a Keyword field to ABP's paging input for facade listings.
 */
using Abp.Application.Services.Dto;

namespace cytaVex.Projects.Blocs.Floors.Appartments.AppartmentFacades.Dtos
{
    public class PagedApartmentFacadeResultRequestDto : PagedResultRequestDto
    {
        public string Keyword { get; set; }
    }
}
