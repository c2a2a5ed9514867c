/*
 * A named, fully audited profession; its Clients collection lists the clients linked through
 * Client.ProfessionId.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Domain;

namespace CytaVex.Clients;

[Table("Professions", Schema = "clients")]
public class Profession : FullAuditedEntity<Guid>
{
    public string? Name { get; set; }

    public Collection<Client> Clients { get; set; }
}
