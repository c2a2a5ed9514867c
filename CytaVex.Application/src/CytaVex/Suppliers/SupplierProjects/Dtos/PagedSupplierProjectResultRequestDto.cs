/*
 * Paging request for supplier-project lists that adds a Keyword to the standard paging fields.
 */
using Abp.Application.Services.Dto;

namespace cytaVex.Suppliers.SupplierProjects.Dtos
{
    public class PagedSupplierProjectResultRequestDto : PagedResultRequestDto
    {
        public string Keyword { get; set; }
    }
}
