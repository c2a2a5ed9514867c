/*
 * Adds a Keyword field to ABP's skip and max-result paging input for bloc listings.
 */
using Abp.Application.Services.Dto;

namespace cytaVex.Projects.Blocs.Dtos
{
    public class PagedBlocResultRequestDto : PagedResultRequestDto
    {
        public string Keyword { get; set; }
    }
}
