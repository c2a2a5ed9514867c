using System.ComponentModel.DataAnnotations;

using CytaVex.Carriers;
using CytaVex.Domain;

namespace CytaVex.Cashiers.Dtos
{
    public class EditCashierDto : EntityDto<Guid>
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
        /// Kind of counterparty; Undefined or null means none is shown on the receipt.
        /// </summary>
        public CashierEntityType? EntityType { get; set; }
        /// <summary>The counterparty of the kind given by <see cref="EntityType"/>.</summary>
        public Guid? EntityId { get; set; }
        /// <summary>The user-editable subject — "règlement espèces", "honoraire", …</summary>
        public Guid? CashierNameId { get; set; }

        /// <summary>The kind of transaction.</summary>
        public TransactionType TransactionType { get; set; }

        /// <summary>The project the transaction concerns.</summary>
        public Guid? ProjectId { get; set; }

        /// <summary>What kind of element the transaction concerns.</summary>
        public CashierPropertyType? PropertyType { get; set; }

        /// <summary>The apartment, parking, premise, listing or project concerned.</summary>
        public Guid? PropertyId { get; set; }

        /// <summary>The <em>compte imputation</em> charged.</summary>
        public Guid? AccountId { get; set; }

        /// <summary>The company's own bank account affected.</summary>
        public Guid? BankAccountId { get; set; }

        /// <summary>The carrier as submitted. See <see cref="EffectiveCarrier"/>.</summary>
        public CarrierRef? Carrier { get; set; }

        /// <summary>The carrier the row is attributed to: the submitted <see cref="Carrier"/>, else the promotion carrier of the project. See <see cref="CreateCashierDto.EffectiveCarrier"/>.</summary>
        public CarrierRef? EffectiveCarrier => CreateCashierDto.EffectiveOf(Carrier, ProjectId);
        /// <summary>
        /// Optional link to the invoice this entry settles.
        /// </summary>
        public Guid? InvoiceId { get; set; }
        public Guid? AttachmentId { get; set; }
        /// <summary>
        /// Soft-removal flag carried with the entry.
        /// </summary>
        public bool IsRemoved { get; set; }
        /// <summary>
        /// The receipt number; when blank, the receipt file is named by date.
        /// </summary>
        public string? Reference { get; set; }

        /// <summary>The TVA rate applied to this entry, in whole percent.</summary>
        public int VatRate { get; set; }

        /// <summary>The <em>droit de timbre</em> charged on this entry.</summary>
        public decimal StampDuty { get; set; }

        /// <summary>
        /// Cheque fields apply only when CashierType is Cheque.
        /// </summary>
        public ChequeStatus? ChequeStatus { get; set; }
        public string? ChequeBankName { get; set; }
        public string? ChequeNumber { get; set; }
        public DateTime? ChequeDueDate { get; set; }
    }
}
