/*
 * A named, fully audited tag with a colour string, stored in the clients schema.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Domain;

namespace CytaVex.Clients;

[Table("Tags", Schema = "clients")]
public class Tag : FullAuditedEntity<Guid>
{
    public string? Name { get; set; }
    public string? Color { get; set; }
}
