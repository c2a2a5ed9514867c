/*
 * Keeps payment totals and a progress value for one client, in its own ClientStats schema.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using CytaVex.Company;

namespace CytaVex.Clients;

[Table("ClientStats", Schema = "ClientStats")]
public class ClientStats : CompanyEntityBase<Guid>
{
    public decimal? TotalPayment { get; set; }
    public decimal? RestTotalPayment { get; set; }
    public decimal? PrograssBar { get; set; }

    /// <summary>
    /// This foreign key, with the required ClientId, ties every stats row to exactly one client.
    /// </summary>
    [ForeignKey("ClientId")]
    public virtual Client Client { get; set; }

    [Required]
    public virtual Guid ClientId { get; set; }
}
