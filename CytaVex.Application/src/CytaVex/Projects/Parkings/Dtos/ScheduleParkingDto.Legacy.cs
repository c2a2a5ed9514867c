/*
 * One installment in a parking's payment schedule, mapped in both directions with ScheduleParking
 * by ABP's AutoMap attribute. It links the client and the parking by nullable id and by object,
 * and records the date, amount, percentage, status, payment type and an optional cheque reference.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using cytaVex.Clients;
using cytaVex.Enums;

namespace cytaVex.Projects.Parkings.Dtos;

[AutoMap(typeof(ScheduleParking))]
public class ScheduleParkingDto: EntityDto<Guid>
{    
    public Guid? ClientId { get; set; }
    public virtual Client Client { get; set; }
    
    public Guid? ParkingId { get; set; }
    public virtual Parking Parking { get; set; }
    public DateTime PaymentDate { get; set; }
    public decimal Amount { get; set; }
    public double Percentage { get; set; }
    public PaymentStatus PaymentStatus { get; set; }
    public Enums.PaymentType PaymentType { get; set; }
    public bool IsLatestSchedule { get; set; }
    
    public string? ChequeReference { get; set; }
}
