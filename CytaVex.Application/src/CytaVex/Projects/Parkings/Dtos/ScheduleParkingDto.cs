using CytaVex.Cashiers;
using CytaVex.Cashiers.Dtos;
using CytaVex.Clients;
using CytaVex.Clients.Dtos;
using CytaVex.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CytaVex.Projects.Parkings.Dtos;

/// <summary>
/// Represents a reservation or sale of a parking space.
/// Each record reflects the payment state and source.
/// </summary>
public class ScheduleParkingDto : EntityDto<Guid>
{
    /// <summary>
    /// FK to the client who reserved or bought the parking.
    /// </summary>
    public Guid? ClientId { get; set; }
    /// <summary>
    /// Navigation to the client entity itself, not a DTO, so mapping copies the entity graph as is.
    /// </summary>
    public virtual Client? Client { get; set; }

    /// <summary>
    /// FK to the parking entity being scheduled.
    /// </summary>
    public Guid? ParkingId { get; set; }
    public virtual Parking? Parking { get; set; }

    /// <summary>
    /// Not stored in DB.
    /// </summary>
    [NotMapped]
    public DateTime PaymentDate { get; set; }

    /// <summary>
    /// Not stored in DB.
    /// </summary>
    [NotMapped]
    public decimal Amount { get; set; }

    /// <summary>
    /// Kept as a double, unlike the decimal amounts, so it may carry binary rounding.
    /// </summary>
    public double Percentage { get; set; }

    /// <summary>
    /// Payment state of the schedule record.
    /// </summary>
    public PaymentStatus PaymentStatus { get; set; }

    /// <summary>
    /// Type of payment (e.g. cash, check, transfer).
    /// </summary>
    public PaymentType PaymentType { get; set; }

    /// <summary>
    /// Indicates if this record is the latest record for the parking.
    /// </summary>
    public bool IsLatestSchedule { get; set; }

    /// <summary>
    /// Reference number or identifier (check number, transfer ID, etc).
    /// </summary>
    public string? ChequeReference { get; set; }

    /// <summary>
    /// FK to the cashier/receiver or payment source.
    /// </summary>
    public Guid? CashierId { get; set; }

    /// <summary>
    /// Records how the schedule was created.
    /// </summary>
    public ScheduleOrigin Origin { get; set; }

    public GetCashierDto? Cashier { get; set; }

    /// <summary>
    /// The pending fields describe a payment not yet settled and may all be null.
    /// </summary>
    public DateTime? PendingPaymentDate { get; set; }
    public decimal? PendingAmount { get; set; }
    public string?PendingReference { get; set; }

}
