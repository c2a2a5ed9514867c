/*
 * Apartment is the stored unit of a floor, in projects.Apartments. It belongs to a Floor through
 * FloorId and may point to a Client, an ApartmentType and an ApartmentFacade. It lists its modes
 * through ApartmentMode rows and its payment instalments through ScheduleApartment rows. Price and
 * negotiation amounts sit beside the status, while the NotMapped members are filled at read time
 * and never stored.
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
    [Table("Apartments", Schema = "projects")]
    public class Apartment : FullAuditedEntity<Guid>
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public double Size { get; set; }
        public decimal Price { get; set; }
        public Status Status { get; set; }
        public PaymentType? PaymentType { get; set; }

        public Guid? ClientId { get; set; }

        public Client Client { get; set; }
            

        public Guid? ApartmentTypeId { get; set; }
        public ApartmentType ApartmentType { get; set; }

        /// <summary>
        /// [Required] on a nullable Guid still makes the column non-null, and data-annotation
        /// validation rejects a null value.
        /// </summary>
        [Required]
        public Guid? ApartmentFacadeId { get; set; }
        public ApartmentFacade ApartmentFacade { get; set; }

        public List<ApartmentMode> ApartmentModes { get; set; }
        /// <summary>
        /// This id is non-nullable, so every stored apartment needs a floor.
        /// </summary>
        public Guid FloorId { get; set; }

        public Floor Floor { get; set; }
        public decimal? Amount { get; set; }
        public decimal? ReferencePrice { get; set; }
        public double? NegociationPercentage { get; set; }
        public decimal? RestOfPayments { get; set; }
        public decimal? TotalPaymentAmount { get; set; }

        public List<File> Pictures { get; set; }

        public virtual List<ScheduleApartment>? ScheduleApartment { get; set; }

        // Read by the semantic cards (SemanticCardsService): the status under the card's name, and the
        // unit's number, finishing, share and the names of its building kept with it.
        public Status ApartmentStatusKind => Status;
        /// <summary>
        /// These NotMapped members hold their default null or zero after a database load until a
        /// caller fills them in memory.
        /// </summary>
        [NotMapped] public string? UnitNo { get; set; }
        [NotMapped] public string? FinishingKind { get; set; }
        [NotMapped] public double Ratio { get; set; }
        [NotMapped] public string? OwnerName { get; set; }
        [NotMapped] public string? ProjectName { get; set; }
        [NotMapped] public string? TowerName { get; set; }
        [NotMapped] public int FloorNumber { get; set; }
        [NotMapped] public int FloorOrdinalInTower { get; set; }
    }
}
