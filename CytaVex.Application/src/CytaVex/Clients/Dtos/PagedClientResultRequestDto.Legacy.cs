/*
 * Adds a Keyword string to ABP's skip-and-take paging request.
 */
using Abp.Application.Services.Dto;

namespace cytaVex.Clients.Dtos
{
    public class PagedClientResultRequestDto : PagedResultRequestDto
    {
        public string Keyword { get; set; }
    }
}
