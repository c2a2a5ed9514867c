/*
 * Input for linking a project to a supplier; it maps onto a SupplierProject, and both ids are
 * required.
 */
using Abp.AutoMapper;
using System;
using System.ComponentModel.DataAnnotations;

namespace cytaVex.Suppliers.SupplierProjects.Dtos
{
    [AutoMapTo(typeof(SupplierProject))]
    public class CreateSupplierProjectDto
    {
        [Required]
        public Guid ProjectId { get; set; }

        [Required]
        public Guid SupplierId { get; set; }

    }
}
