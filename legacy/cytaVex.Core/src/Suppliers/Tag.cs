/*
 * A named label with a colour value, stored in suppliers.Tags.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Abp.Application.Features;
using Abp.Domain.Entities.Auditing;


namespace cytaVex.Suppliers;

[Table("Tags", Schema = "suppliers")]

public class Tag : FullAuditedEntity<Guid>
{
    public string Name { get; set; }
    public string Color { get; set; }
}
