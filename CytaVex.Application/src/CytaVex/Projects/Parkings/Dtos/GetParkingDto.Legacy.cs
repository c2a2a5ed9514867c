/*
 * Read model for one parking, filled from the Parking entity by ABP's AutoMapFrom attribute, which
 * copies members whose names match. Besides the price and payment fields, it carries the project
 * name, the client id and client detail, and the schedule entries as entity objects.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using cytaVex.Authorization.Users;
using cytaVex.Clients.Dtos;
using cytaVex.Enums;

namespace cytaVex.Projects.Parkings.Dtos;

[AutoMapFrom(typeof(Parking))]
public class GetParkingDto : EntityDto<Guid>
{
    [Required] public string Name { get; set; }

    [Required] public Guid ProjectId { get; set; }
    
    public string? ProjectName { get; set; }
    
    public Status Status { get; set; } 
    
    /// <summary>
    /// This uses Enums.PaymentType, while EditParkingDto uses CashierType for its PaymentType.
    /// </summary>
    public Enums.PaymentType? PaymentType { get; set; }
    
    public decimal? TotalPrice { get; set; }

    
    public decimal? Payments { get; set; }
    public Guid? ClientId { get; set; }
    public GetClientDto? Client { get; set; }
    
    public virtual List<ScheduleParking> ScheduleParkings { get; set; }
}
