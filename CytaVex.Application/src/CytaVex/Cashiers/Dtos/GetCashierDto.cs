using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using CytaVex.Company;
using CytaVex.Domain;
using CytaVex.Projects.Dtos;

namespace CytaVex.Cashiers.Dtos
{
    /// <summary>
    /// Wire shape of a cashier entry. This is not the table projected as-is: it carries the resolved
    /// <see cref="CashierName"/> label, the <see cref="Project"/> join, and a denormalised
    /// <see cref="DeletedByName"/> for the deleted-history view.
    /// </summary>
    public class GetCashierDto : EntityDto<Guid>
    {
        [Required]
        public CashierType CashierType { get; set; }
        [Required]
        public DateTime Date { get; set; }
        /// <summary>
        /// Nullable so that a missing amount stays distinct from zero.
        /// </summary>
        [Required]
        public decimal? Amount { get; set; }
        public string? Comment { get; set; }
        public CashierEntityType? EntityType { get; set; }
        public Guid? EntityId { get; set; }
        /// <summary>
        /// Set only on removed entries, for the deleted-history view.
        /// </summary>
        public DateTime? DeletionTime { get; set; }
        /// <summary>
        /// The user who removed the entry; DeletedByName holds the display name.
        /// </summary>
        public long? DeleterUserId { get; set; }
        public string? DeletedByName { get; set; }
        /// <summary>
        /// The label entity carried in full so the list can show its name without another lookup.
        /// </summary>
        public CashierName? CashierName { get; set; }
        public Guid? CashierNameId { get; set; }

        /// <summary>The kind of transaction. A row without one carries <see cref="TransactionType.Undefined"/>.</summary>
        public TransactionType TransactionType { get; set; }

        /// <summary>Whether the row carries a transaction type.</summary>
        public bool HasTransactionType => TransactionType is not TransactionType.Undefined;

        /// <summary>The project the cashier row is attributed to.</summary>
        public Guid? ProjectId { get; set; }
        /// <summary>
        /// Filled only when the read layer joins the project; it may be null even when ProjectId is
        /// set.
        /// </summary>
        public GetProjectDto? Project { get; set; }

        /// <summary>What kind of element the transaction concerns — apartment, parking, premise, listing or whole project.</summary>
        public CashierPropertyType? PropertyType { get; set; }

        /// <summary>The apartment, parking, premise, listing or project concerned.</summary>
        public Guid? PropertyId { get; set; }

        /// <summary>The <em>compte imputation</em> charged.</summary>
        public Guid? AccountId { get; set; }

        /// <summary>The company's own bank account affected, where the transaction moves money through one.</summary>
        public Guid? BankAccountId { get; set; }
        /// <summary>
        /// Optional link to the invoice this entry settles.
        /// </summary>
        public Guid? InvoiceId { get; set; }
        public Guid? AttachmentId { get; set; }
        /// <summary>
        /// Soft-removal flag; removed rows appear in the deleted-history view.
        /// </summary>
        public bool IsRemoved { get; set; }
        public string? Reference { get; set; }

        /// <summary>The display name of the counterparty (client/supplier/employee). Populated by the read layer, not a column.</summary>
        [NotMapped]
        public string? EntityName { get; set; }

        /// <summary>The display label of the property concerned, resolved by the read layer.</summary>
        [NotMapped]
        public string? PropertyName { get; set; }

        /// <summary>The TVA rate applied, in whole percent.</summary>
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
