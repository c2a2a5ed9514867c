/*
 * Paging request for projects with a keyword and sorting, normalized before use.
 */
using System;
using Abp.Application.Services.Dto;
using Abp.Runtime.Validation;
using cytaVex.Projects.Dtos;

namespace cytaVex.Projects.Dtos
{
    public class PagedProjectResultRequestDto : PagedResultRequestDto, ISortedResultRequest, IShouldNormalize
    {
        public string Keyword { get; set; }
        public string Sorting { get; set; }
            /// <summary>
            /// An empty or null Sorting becomes "creationTime desc". A Keyword of " villa " becomes
            /// "villa", and null stays null.
            /// </summary>
            public void Normalize()
            {
                if (string.IsNullOrEmpty(Sorting))
                {
                    Sorting = "creationTime desc";
                }
                Keyword = Keyword?.Trim();
            }
    }
}
