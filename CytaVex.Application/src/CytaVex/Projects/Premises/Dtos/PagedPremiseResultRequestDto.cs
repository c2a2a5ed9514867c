/*
 * Paging request that adds a free-text Keyword to ABP's SkipCount and MaxResultCount.
 */
using Abp.Application.Services.Dto;

namespace cytaVex.Projects.Premises.Dtos
{
    public class PagedPremiseResultRequestDto : PagedResultRequestDto
    {
        public string Keyword { get; set; }
    }
}
