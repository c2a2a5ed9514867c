/*
 * Describes one client payment on an apartment in a project, with the apartment's floor, bloc,
 * type and size. The payment date is carried as text, and the price, total and remaining amounts
 * may be null.
 */
namespace cytaVex.Projects.Dtos;

public class ClientApartmentDto
{
    public Guid PaymentId { get; set; }
    public Guid? ProjectId { get; set; }
    public bool IsSchedule { get; set; }
    public Guid? ApartmentId { get; set; }
    public string? Name { get; set; }
    public string? ClientName { get; set; }
    public Guid? ClientId { get; set; }
    public string? PaymentDate { get; set; }
    public decimal? Price { get; set; }
    public decimal? TotalAmount { get; set; }
    public decimal? RestOfPayment { get; set; }
    public string? Floor { get; set; }
    public string? Bloc { get; set; }
    public ApartmentType ApartmentType { get; set; }
    public double Size { get; set; }
}
