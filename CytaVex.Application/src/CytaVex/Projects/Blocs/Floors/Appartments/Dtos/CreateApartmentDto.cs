/*
 * Carries the input for creating an apartment, keyed by a Guid id. Amount has no setter: it is
 * computed as Size times Price, so it is null while Price is null, and Size 80 with Price 1500
 * gives 120000.
 */
using CytaVex.Domain;
using CytaVex.Enums;

namespace CytaVex.Projects.Blocs.Floors.Appartments.Dtos;

public class CreateApartmentDto : EntityDto<Guid>
{
    public string Name { get; set; }

    public string Description { get; set; }

    public double Size { get; set; }

    /// <summary>
    ///     Prix unitaire
    /// </summary>
    public decimal? Price { get; set; }

    /// <summary>
    ///     Montant total
    /// </summary>
    public decimal? Amount => (decimal)Size * Price;

    public Guid FloorId { get; set; }

    public Status Status { get; set; }

    public Guid ApartmentTypeId { get; set; }

    public Guid ApartmentFacadeId { get; set; }

    /// <summary>
    /// Nullable, so an apartment can be created with no client.
    /// </summary>
    public Guid? ClientId { get; set; }

    public List<ApartmentMode> ApartmentModes { get; set; }
    
    public PaymentType? PaymentType { get; set; }
    public decimal? RestOfPayments { get; set; }
    public decimal? ReferencePrice { get; set; }
    public double? NegociationPercentage { get; set; }
    public decimal? TotalPaymentAmount { get; set; }
}
