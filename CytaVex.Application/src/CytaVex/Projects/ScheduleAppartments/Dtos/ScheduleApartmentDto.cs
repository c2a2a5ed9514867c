using CytaVex.Cashiers.Dtos;
using CytaVex.Clients;
using CytaVex.Domain;
using CytaVex.Enums;
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Security.Claims;

namespace CytaVex.Projects.ScheduleAppartments.Dtos
{
    /// <summary>
    /// Installment of an apartment sale carried between layers; the inherited audited base supplies
    /// the Guid id and audit fields.
    /// </summary>
    public class ScheduleApartmentDto : FullAuditedEntityDto<Guid>
    {
        public Guid? ClientId { get; set; }
        public virtual Client? Client { get; set; }
        public Guid? AppartmentId { get; set; }
        public virtual Apartment? Apartment { get; set; }

        /// <summary>
        /// NotMapped makes Entity Framework skip this column, so the value exists only in memory
        /// and is not stored.
        /// </summary>
        [NotMapped]
        public DateTime PaymentDate { get; set; }
        [NotMapped]
        public decimal Amount { get; set; }

        /// <summary>
        /// Price of the whole apartment, which Percentage is measured against.
        /// </summary>
        public decimal TotalAmountOfAppartment { get; set; }

        public double Percentage { get; set; }

        public PaymentStatus PaymentStatus { get; set; }
        public PaymentType PaymentType { get; set; }
       /// <summary>
       /// Defaults to false, so only code that sets it marks a schedule as the latest.
       /// </summary>
       public bool IsLatestSchedule { get; set; } = false;

        /// <summary>
        /// In memory only, like PaymentDate and Amount; it is not stored.
        /// </summary>
        [NotMapped]
        public bool IsCreate { get; set; }
        public string? ChequeReference { get; set; }

        public Guid? CashierId { get; set; }

        /// <summary>
        /// Origine de l'échéance : Normal (directe) ou Pending (créée depuis la page des retards)
        /// </summary>
        public ScheduleOrigin Origin { get; set; }

        /// <summary>
        /// Set only when the installment was handled by a cashier; otherwise null.
        /// </summary>
        public GetCashierDto? Cashier { get; set; }

        // ── Délai de paiement différé ──

        /// <summary>
        /// Date prévue du paiement futur (différé).
        /// Si renseignée, la mensualité n'est PAS comptée dans les totaux tant que la date n'est pas atteinte.
        /// </summary>
        public DateTime? PendingPaymentDate { get; set; }

        /// <summary>
        /// Montant attendu pour le paiement futur.
        /// </summary>
        public decimal? PendingAmount { get; set; }

        /// <summary>
        /// Référence du paiement attendu (ex: "à calculer").
        /// </summary>
        public string? PendingReference { get; set; }

        /// <summary>
        /// ID de la tranche liée (right_contrats.id_tranche).
        /// Si renseignée, l'échéance est en attente d'une jalon payment.
        /// </summary>
        public Guid? MilestoneId { get; set; }

        /// <summary>
        /// Nombre de jours du délai de paiement après la jalon (0 à 30+).
        /// Calculé à la sync : paymentDate - milestone.DateReceived.
        /// </summary>
        public int PaymentTermDays { get; set; } = 0;

        /// <summary>
        /// Nom de la tranche/jalon — renseigné uniquement pour l'affichage HTML.
        /// </summary>
        [NotMapped]
        public string? MilestoneName { get; set; }

        /// <summary>
        /// Indique si l'échéance est en attente d'une jalon (pas encore déclenchée).
        /// </summary>
        public bool IsAwaitingMilestone => MilestoneId != null && PendingPaymentDate == null;
    }
}
