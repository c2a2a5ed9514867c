/*
 * A person at a supplier, stored in suppliers.SupplierContacts; SupplierId is non-nullable, so
 * every contact must belong to a supplier.
 */
using Abp.Domain.Entities.Auditing;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using cytaVex.Enums;

namespace cytaVex.Suppliers;

[Table("SupplierContacts", Schema = "suppliers")]
public class SupplierContacts : FullAuditedEntity<Guid>
{
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string ContactEmail { get; set; }
    public string ContactPhone { get; set; }
    public Sex Sex { get; set; }

    public Guid SupplierId { get; set; }
    public Supplier Supplier { get; set; }

}
