/*
 * Premise is a unit held directly by a project rather than by a floor, stored in
 * projects.Premises, and it needs a name, a whole-number size, a parking count and a ProjectId.
 * Like Apartment, it carries a status, an optional client, payment figures, pictures and its
 * instalments through SchedulePremise rows.
 */
using CytaVex.Domain;
using CytaVex.Clients;
using CytaVex.Enums;
using File = CytaVex.Files.File;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CytaVex.Projects
{
    [Table("Premises", Schema = "projects")]
    public class Premise : FullAuditedEntity<Guid>
    {
        [Required]
        public string Name { get; set; }

        [Required]
        public int Size { get; set; }

        [Required]
        public int NumberOfParking { get; set; }

        [Required]
        public virtual Guid ProjectId { get; set; }
        public virtual Project Project { get; set; }
        /// <summary>
        /// New premises start as Available unless the caller sets another status.
        /// </summary>
        public Status Status { get; set; } = Status.Available;

        public PaymentType? PaymentType { get; set; }

        public Guid? ClientId { get; set; }

        public Client Client { get; set; }

        public decimal? Payments { get; set; }
        public decimal? TotalPrice { get; set; }
        public decimal? RestOfPayment { get; set; }
        public decimal? TotalPaymentAmount { get; set; }
        public decimal? ReferencePrice { get; set; }
        public double? NegociationPercentage { get; set; }

        public List<File> Pictures { get; set; }

        public virtual List<SchedulePremise>? SchedulePremises { get; set; }
    }
}
