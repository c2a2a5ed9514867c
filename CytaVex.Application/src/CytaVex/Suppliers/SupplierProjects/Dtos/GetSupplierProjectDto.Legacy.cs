/*
 * Output shape mapped from a SupplierProject that returns both foreign keys along with the
 * Supplier and Project entities themselves.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using cytaVex.Projects;
using System;

namespace cytaVex.Suppliers.SupplierProjects.Dtos
{
    [AutoMapFrom(typeof(SupplierProject))]
    public class GetSupplierProjectDto : EntityDto<Guid>
    {
        public Guid SupplierId { get; set; }
        public Supplier Supplier { get; set; }
        public Guid ProjectId { get; set; }
        public Project Project { get; set; }
    }
}
