/*
 * Flat row combining a payment, an apartment and its client. It holds ids, names, the floor and
 * bloc as plain text, the apartment type and size, and price, total and remaining amounts.
 * PaymentDate is a string, so it must be formatted before the row is filled.
 */
using CytaVex.Projects.Blocs.Floors.Appartments.Dtos;

namespace CytaVex.Projects.Dtos;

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
    public string Floor { get; set; }
    public string Bloc { get; set; }
    public ApartmentType ApartmentType { get; set; }
    public double Size { get; set; }
}
