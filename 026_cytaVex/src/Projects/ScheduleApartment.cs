using Abp.Domain.Entities.Auditing;
using cytaVex.Clients;
using cytaVex.Enums;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace cytaVex.Projects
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

        public DateTime PaymentDate { get; set; }
        public decimal Amount { get; set; }
        public double Percentage { get; set; }
        public PaymentStatus PaymentStatus { get; set; }
        public PaymentType PaymentType { get; set; }
        public bool IsLatestSchedule { get; set; }

        public string? ChequeReference { get; set; }

    }
}
