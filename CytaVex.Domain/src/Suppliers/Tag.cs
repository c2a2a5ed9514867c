/*
 * A named, coloured supplier tag, built on FullAuditedEntity rather than the CompanyEntityBase the
 * other entities use.
 */
using CytaVex.Domain;

namespace CytaVex.Suppliers;
using System.ComponentModel.DataAnnotations.Schema;

[Table("Tags", Schema = "suppliers")]
public class Tag : FullAuditedEntity<Guid>
{
    public string Name { get; set; }
    public string Color { get; set; }

}
