using System.ComponentModel.DataAnnotations;

using CytaVex.Carriers;

namespace CytaVex.Cashiers.Dtos
{
    public class CreateCashierDto
    {
        [Required]
        public CashierType CashierType { get; set; }
        [Required]
        public DateTime Date { get; set; }
        /// <summary>
        /// Nullable so that Required can reject a missing amount rather than read it as zero.
        /// </summary>
        [Required]
        public decimal? Amount { get; set; }
        public string? Comment { get; set; }

        /// <summary>
        /// The kind of counterparty behind the entry (client, supplier or employee), with its id in <see cref="EntityId"/>.
        /// </summary>
        public CashierEntityType? EntityType { get; set; }
        /// <summary>
        /// Meaningful only together with EntityType.
        /// </summary>
        public Guid? EntityId { get; set; }

        /// <summary>The user-editable subject — "règlement espèces", "honoraire", …</summary>
        public Guid? CashierNameId { get; set; }

        /// <summary>The kind of transaction.</summary>
        public TransactionType TransactionType { get; set; }

        /// <summary>The project the transaction concerns.</summary>
        public Guid? ProjectId { get; set; }

        /// <summary>What kind of element the transaction concerns: an apartment, parking, premise, listing or the whole project.</summary>
        public CashierPropertyType? PropertyType { get; set; }

        /// <summary>The apartment, parking, premise, listing or project concerned.</summary>
        public Guid? PropertyId { get; set; }

        /// <summary>The <em>compte imputation</em> to be charged.</summary>
        public Guid? AccountId { get; set; }

        /// <summary>The company's own bank account affected, where the entry moves money through one.</summary>
        public Guid? BankAccountId { get; set; }

        /// <summary>
        /// Optional link to the invoice this entry settles.
        /// </summary>
        public Guid? InvoiceId { get; set; }
        public Guid? AttachmentId { get; set; }
        /// <summary>
        /// Soft-removal flag carried with the entry.
        /// </summary>
        public bool IsRemoved { get; set; }
        /// <summary>The receipt number.</summary>
        public string? Reference { get; set; }

        /// <summary>The TVA rate applied to this entry, in whole percent.</summary>
        public int VatRate { get; set; }

        /// <summary>The <em>droit de timbre</em> charged on this entry.</summary>
        public decimal StampDuty { get; set; }

        /// <summary>
        /// Cheque fields apply only when CashierType is Cheque.
        /// </summary>
        public ChequeStatus? ChequeStatus { get; set; }
        /// <summary>The bank on the cheque (name only).</summary>
        public string? ChequeBankName { get; set; }
        /// <summary>The cheque number.</summary>
        public string? ChequeNumber { get; set; }
        /// <summary>The cheque's payment/due date.</summary>
        public DateTime? ChequeDueDate { get; set; }

        /// <summary>
        /// The carrier as submitted. See <see cref="EffectiveCarrier"/>.
        /// </summary>
        public CarrierRef? Carrier { get; set; }

        /// <summary>
        /// The carrier the row is attributed to: the submitted <see cref="Carrier"/>, else the promotion carrier of <see cref="ProjectId"/>, if any.
        /// </summary>
        public CarrierRef? EffectiveCarrier => EffectiveOf(Carrier, ProjectId);

        /// <summary>
        /// A submitted carrier always wins; without one, a project id alone yields a promotion
        /// carrier, and with neither the entry has no carrier.
        /// </summary>
        internal static CarrierRef? EffectiveOf(CarrierRef? carrier, Guid? projectId) =>
            carrier ?? (projectId is Guid id ? new CarrierRef("promotion", id) : null);
    }
}
