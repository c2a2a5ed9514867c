/*
 * Holds the criteria for filtering cashier entries as reactive properties. Each one is nullable,
 * so any criterion can be left empty.
 */
using cytaVex.Cashiers;
using cytaVex.Cashiers.Dtos;
using ReactiveUI.Fody.Helpers;
using System;
using ReactiveUI;

namespace cytaVex.Modules.Cashier.Models
{
    public class CashierFilterLocal : ReactiveObject
    {
        /// <summary>
        /// [Reactive] has ReactiveUI.Fody weave change notification into the setter, so bound views
        /// see each edit.
        /// </summary>
        [Reactive] public DateTime? StartDate { get; set; }
        [Reactive] public DateTime? EndDate { get; set; }
        [Reactive] public CashierType? CashierType { get; set; }
        [Reactive] public TransactionType? TransactionType { get; set; }
        [Reactive] public CashierEntityType? EntityType { get; set; }
        [Reactive] public CashierNameDto? CashierName { get; set; }
    }
}
