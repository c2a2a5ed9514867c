/*
 * Models one cashier entry as a reactive object whose woven [Reactive] setters raise change
 * notifications for bound views. Data-annotation attributes mark the fields a validator must find
 * filled. CashierProfile maps this type both ways to the get, create and edit DTOs, so renaming a
 * property changes which DTO member it pairs with.
 */
using cytaVex.Cashiers;
using cytaVex.Extensions;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.ComponentModel.DataAnnotations;
using ReactiveUI.Validation.Abstractions;
using ReactiveUI.Validation.Contexts;
using ReactiveUI.Validation.Extensions;

namespace cytaVex.Modules.Cashier.Models
{
    public class CashierLocal : ReactiveObject
    {
        /// <summary>
        /// Id has no [Reactive], so setting it raises no change notification.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Because the type is nullable, a null value is what makes this Required check fail.
        /// </summary>
        [Required(ErrorMessage = "Type is required.")]
        [Reactive] public CashierType? CashierType { get; set; }

        [Required(ErrorMessage = "Date is required.")]
        [Reactive] public DateTime Date { get; set; }

        /// <summary>
        /// Amount is nullable, so an entry with no amount yet can be told apart from zero and
        /// reported by Required.
        /// </summary>
        [Required(ErrorMessage = "Amount is required.")]
        [Reactive] public decimal? Amount { get; set; }

        [Reactive] public CashierEntityType? EntityType { get; set; }

        [Reactive] public Guid? EntityId { get; set; }

        [Reactive] public Guid? CashierNameId { get; set; }

        [Reactive] public TransactionType? TransactionType { get; set; }

        [Reactive] public string? Comment { get; set; }

        [Reactive] public string? Reference { get; set; }

        [Reactive] public Guid? ProjectId { get; set; }

        [Reactive] public CashierPropertyType? PropertyType { get; set; }

        [Reactive] public Guid? PropertyId { get; set; }

        [Reactive] public bool IsChecked { get; set; }
        [Reactive] public Guid? AttachmentId { get; set; }        
        [Reactive] public bool IsRemoved { get; set; }
    }
}
