/*
 * A named supplier category in suppliers.Categories; suppliers point to it through
 * Supplier.CategoryId and are listed in Suppliers.
 */
using Abp.Domain.Entities.Auditing;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace cytaVex.Suppliers;

[Table("Categories", Schema = "suppliers")]
public class Category : FullAuditedEntity<Guid>
{
    public string Name { get; set; }

    public Guid? SupplierId { get; set; }
    public Collection<Supplier> Suppliers { get; set; }
}
