/*
 * Paged, sorted project search input; ABP calls Normalize before the service runs, which defaults
 * sorting to newest first and trims the keyword, leaving a null keyword null.
 */
using Abp.Runtime.Validation;
using cytaVex.Dtos;
using System;

namespace cytaVex.Repositories.Projects.Dto;

public class GetAllProjectsInputDto :PagedAndSortedInputDto, IShouldNormalize
{
    public string Keyword { get; set; }
    public bool? IsDraft { get; set; }

    public void Normalize()
    {
        if (string.IsNullOrEmpty(Sorting))
        {
            Sorting = "creationTime desc";
        }
            
        Keyword = Keyword?.Trim();
    }
}
