using CytaVex.Domain;
using CytaVex.Clients;
using CytaVex.Enums;
using CytaVex.Cashiers;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace CytaVex.Projects
{
    /// <summary>
    /// One installment of an apartment's payment plan, kept in the clients schema.
    /// </summary>
    [Table("ScheduleApartment", Schema = "clients")]
    public class ScheduleApartment : FullAuditedEntity<Guid>
    {

        public Guid? ClientId { get; set; }
        public virtual Client Client { get; set; }

        /// <summary>
        /// Both links are nullable, so a row need not name a client or apartment.
        /// </summary>
        public Guid? ApartmentId { get; set; }
        public virtual Apartment Apartment { get; set; }

        /// <summary>
        /// Payment date, amount and cheque reference are no longer stored on the instalment (the
        /// cash movement holds them); kept here, unmapped, for the screens that still read them.
        /// </summary>
        [NotMapped]
        public DateTime PaymentDate { get; set; }
        [NotMapped]
        public decimal Amount { get; set; }
        public double Percentage { get; set; }
        public PaymentStatus PaymentStatus { get; set; }
        public PaymentType PaymentType { get; set; }
        public bool IsLatestSchedule { get; set; }

        [NotMapped]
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

        /// <summary>
        /// The construction milestone this instalment waits for; its due date is set when the
        /// milestone is reached, PaymentTermDays later.
        /// </summary>
        public Guid? MilestoneId { get; set; }
        public int PaymentTermDays { get; set; }

        /// <summary>
        /// The invoice of this call for funds and the last automatic reminder sent on it; not stored
        /// yet, so they stay empty.
        /// </summary>
        [NotMapped]
        public Guid? PendingInvoiceId { get; set; }
        [NotMapped]
        public DateTime? LastInvoiceReminderOn { get; set; }
        [NotMapped]
        public string LastInvoiceReminderRole { get; set; }

        [NotMapped]
        public bool IsAwaitingMilestone => MilestoneId != null && PendingPaymentDate == null;

    }
}
