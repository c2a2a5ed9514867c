using CytaVex.Domain;
using CytaVex.Clients;
using CytaVex.Enums;
using CytaVex.Cashiers;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace CytaVex.Projects
{
    /// <summary>
    /// One installment of a parking's payment plan, kept in the clients schema.
    /// </summary>
    [Table("ScheduleParking", Schema = "clients")]
    public class ScheduleParking : FullAuditedEntity<Guid>
    {

        public Guid? ClientId { get; set; }
        public virtual Client Client { get; set; }

        /// <summary>
        /// Both links are nullable, so a row need not name a client or parking.
        /// </summary>
        public Guid? ParkingId { get; set; }
        public virtual Parking Parking { get; set; }

        public DateTime PaymentDate { get; set; }
        public decimal Amount { get; set; }
        public double Percentage { get; set; }
        public PaymentStatus PaymentStatus { get; set; }
        public PaymentType PaymentType { get; set; }
        public bool IsLatestSchedule { get; set; }

        public string? ChequeReference { get; set; }

        /// <summary>
        /// The cash movement that settled this instalment, once paid at the counter.
        /// </summary>
        public Guid? CashierId { get; set; }
        public virtual Cashier Cashier { get; set; }

        /// <summary>
        /// A payment announced but not yet cashed: amount, date and reference.
        /// </summary>
        public decimal? PendingAmount { get; set; }
        public DateTime? PendingPaymentDate { get; set; }
        public string PendingReference { get; set; }

        public ScheduleOrigin Origin { get; set; }

    }
}
