/*
 * Edit input for a parking, keyed by the Guid Id inherited from EntityDto and mapped onto Parking.
 * Along with the name and project it carries optional sale data: payment type, client, amount,
 * payments and total price.
 */
using System.ComponentModel.DataAnnotations;
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using cytaVex.Cashiers;
using cytaVex.Enums;

namespace cytaVex.Projects.Parkings.Dtos;

[AutoMapTo(typeof(Parking))]
public class EditParkingDto : EntityDto<Guid>
{
    [Required] public string Name { get; set; }

    [Required] public Guid ProjectId { get; set; }

    public CashierType? PaymentType { get; set; }
    public Guid? ClientId { get; set; }
    public double? Amount { get; set; }

    /// <summary>
    /// A new instance starts as Status.Avalible unless the caller sets another status.
    /// </summary>
    public Status Status { get; set; } = Status.Avalible;

    public decimal? Payments { get; set; }
    public decimal? TotalPrice { get; set; }
}
