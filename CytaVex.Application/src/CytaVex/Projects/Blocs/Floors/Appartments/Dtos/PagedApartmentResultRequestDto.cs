/*
 * Paging request for apartments with optional keyword and client filters.
 */
using Abp.Application.Services.Dto;
using System;

namespace cytaVex.Projects.Blocs.Floors.Appartments.Dtos
{
    public class PagedApartmentResultRequestDto : PagedResultRequestDto
    {
        public string? Keyword { get; set; }
        public Guid? ClientId { get; set; }
    }
}
