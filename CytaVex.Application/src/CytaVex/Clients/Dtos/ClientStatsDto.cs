/*
 * Carries a client's payment total, remaining payment and progress value, along with the client
 * entity and its identifier.
 */
using CytaVex.Domain;
namespace CytaVex.Clients.Dtos;

public class ClientStatsDto : FullAuditedEntityDto<Guid>
{
    public decimal? TotalPayment { get; set; }

    public decimal? RestTotalPayment { get; set; }

    public decimal? PrograssBar { get; set; }

    public Client Client { get; set; }
    public virtual Guid ClientId { get; set; }
}
