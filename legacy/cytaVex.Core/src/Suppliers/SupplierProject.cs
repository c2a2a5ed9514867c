/*
 * The join row for the many-to-many link between suppliers and projects; both ids are required by
 * their non-nullable type.
 */
using Abp.Domain.Entities.Auditing;
using cytaVex.Projects;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace cytaVex.Suppliers;

[Table("SupplierProjects", Schema = "suppliers")]

public class SupplierProject : FullAuditedEntity<Guid>
{
    public Guid SupplierId { get; set; }
    public Supplier Supplier { get; set; }
    public Guid ProjectId { get; set; }
    public Project Project { get; set; }
}
