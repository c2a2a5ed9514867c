/*
 * Editable form state for one cashier entry, which CashierProfile maps to and from the cashier
 * DTOs. Most properties raise change notifications through ReactiveUI.Fody, but RowVersion, Id and
 * Carrier are plain properties, so setting them notifies no binding. Data annotations mark the
 * type, date and amount as required for validation.
 */
using System;
using System.ComponentModel.DataAnnotations;
using CytaVex.Cashiers;
using CytaVex.Carriers;
using CytaVex.Domain;
using CytaVex.Treasury;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;


namespace CytaVex.Modules.Cashier.Models
{
    public class CashierLocal : ReactiveObject, IHasConcurrencyToken
    {
        #region Props

        /// <summary>
        /// Row version needed by IHasConcurrencyToken; it travels with the entry as a plain byte
        /// array and raises no notification when set.
        /// </summary>
        public byte[]? RowVersion { get; set; }

        public Guid Id { get; set; }


        /// <summary>
        /// Nullable so that an unchosen type is null and fails the Required check instead of
        /// silently holding the enum's default value.
        /// </summary>
        [Required(ErrorMessage = "Type is required.")]
        [Reactive]
        public CashierType? CashierType { get; set; }

        [Required(ErrorMessage = "Date is required.")]
        [Reactive]
        public DateTime Date { get; set; }


        /// <summary>
        /// Nullable for the same reason: an empty amount is null and fails Required, whereas a
        /// plain decimal would hold 0 and pass.
        /// </summary>
        [Required(ErrorMessage = "Amount is required.")]
        [Reactive]
        public decimal? Amount { get; set; }

        [Reactive]
        public CashierEntityType? EntityType { get; set; }


        [Reactive]
        public Guid? EntityId { get; set; }

        [Reactive]
        public Guid? CashierNameId { get; set; }

        
        [Reactive]
        public TransactionType? TransactionType { get; set; }


        [Reactive]
        public string? Comment { get; set; }

        [Reactive]
        public string? Reference { get; set; }

        [Reactive]
        public string? ChequeBankName { get; set; }

        [Reactive]
        public string? ChequeNumber { get; set; }

        [Reactive]
        public DateTime? ChequeDueDate { get; set; }

        [Reactive]
        public Guid? ProjectId { get; set; }
    

        public CarrierRef? Carrier { get; set; }

        [Reactive]
        public CashierPropertyType? PropertyType { get; set; }

        [Reactive]
        public Guid? PropertyId { get; set; }

        [Reactive]
        public Guid? AccountId { get; set; }

        [Reactive]
        public Guid? BankAccountId { get; set; }

        [Reactive]
        public Guid? InvoiceId { get; set; }


        /// <summary>
        /// VatRate and StampDuty are non-nullable, so a new instance starts with 0 in both rather
        /// than an empty value.
        /// </summary>
        [Reactive]
        public int VatRate { get; set; }

        [Reactive]
        public decimal StampDuty { get; set; }

        [Reactive]
        public bool IsChecked { get; set; }
      

        [Reactive]
        public Guid? AttachmentId { get; set; }

        /// <summary>
        /// Mapster fills this from GetCashierDto.IsRemoved by matching the property name.
        /// </summary>
        [Reactive]
        public bool IsRemoved { get; set; }

        #endregion

    }
}
