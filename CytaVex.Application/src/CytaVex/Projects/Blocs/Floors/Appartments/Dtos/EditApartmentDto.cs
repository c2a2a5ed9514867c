/*
 * Carries the input for editing an apartment. Unlike the create input, Amount here is a settable
 * value rather than one derived from Size and Price, and PaymentType uses the CashierType enum.
 */
using CytaVex.Cashiers;
using CytaVex.Domain;

namespace CytaVex.Projects.Blocs.Floors.Appartments.Dtos;

public class EditApartmentDto : EntityDto<Guid>
{
    public string Name { get; set; }

    public string Description { get; set; }

    public double Size { get; set; }

    /// <summary>
    ///     Price unitaire
    /// </summary>
    public decimal? Price { get; set; }

    public Status Status { get; set; }

    public CashierType? PaymentType { get; set; }

    /// <summary>
    /// Nullable, so an edit can leave the apartment with no client.
    /// </summary>
    public Guid? ClientId { get; set; }

    public Guid ApartmentTypeId { get; set; }

    public Guid ApartmentFacadeId { get; set; }

    public Guid FloorId { get; set; }

    /// <summary>
    ///     Montant Total
    /// </summary>
    public decimal? Amount { get; set; }

    public decimal? Payment { get; set; }

    public decimal? RestOfPayments { get; set; }
    public decimal? ReferencePrice { get; set; }
    public double? NegociationPercentage { get; set; }
    public decimal? TotalPaymentAmount { get; set; }
}
