/*
 * Paged project query input that adds a keyword filter and a sorting text.
 */
using CytaVex.Domain;

namespace CytaVex.Projects.Dtos;

public class PagedProjectResultRequestDto : PagedInputDto
{
    public string Keyword { get; set; }
    public string Sorting { get; set; }
}
