using CytaVex.Domain;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace CytaVex.Projects
{
    /// <summary>
    /// Stored counts and totals for one project; they change only when something writes them, not
    /// when units or payments change.
    /// </summary>
    [Table("ProjectStats", Schema = "projectStats")]
    public class ProjectStats : FullAuditedEntity<Guid>
    {
        public int PremiseCount { get; set; }
        public int BlocCount { get; set; }
        public int FloorCount { get; set; }
        public int ApartmentCount { get; set; }
        public int AvailableApartmentCount { get; set; }
        public int SoldApartmentCount { get; set; }
        public int ReserveApartmentCount { get; set; }
        public int ParkingCount { get; set; }
        public int AvailableParkingCount { get; set; }
        public int AvailablePremiseCount { get; set; }
        public double TotalSize { get; set; }

        /// <summary>
        /// Total amount to pay for all selled apartments and parkings
        /// </summary>
        public decimal? TotalPrice { get; set; }

        /// <summary>
        /// Total amount paid by client for all selled apartments and parkings
        /// </summary>
        public decimal? PaymentByClient { get; set; }

        /// <summary>
        /// Total amount paid by suppliers on this project
        /// </summary>
        public decimal? PaymentBySupplier { get; set; }

        /// <summary>
        /// Total payment wether by client or by supplier
        /// </summary>
        public decimal? TotalPayment { get; set; }

        /// <summary>Paid instalments by means of payment.</summary>
        public decimal? PaymentByCash { get; set; }
        public decimal? PaymentByCredit { get; set; }
        public decimal? PaymentByBank { get; set; }
        public double PrograssBar { get; set; }

        //Entity relationship
        public Guid ProjectId { get; set; }
        /// <summary>
        /// One-to-one with Project through ProjectId.
        /// </summary>
        public Project Project { get; set; }
    }
}
