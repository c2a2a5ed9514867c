/*
 * Holds the criteria a user picks to narrow the cashier list: a date range, cashier, transaction
 * and entity type choices, and selected bank account, cashier name, project, client, supplier and
 * unit records. ReactiveUI.Fody weaves each [Reactive] property to raise change notifications, so
 * bindings and observers see every edit.
 */
using System;
using CytaVex.Cashiers;
using CytaVex.Cashiers.Dtos;
using CytaVex.Clients.Dtos;
using CytaVex.Projects.Dtos;
using CytaVex.Projects.Units;
using CytaVex.Suppliers.Dtos;
using CytaVex.Treasury;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Cashier.Models
{
    public class CashierFilterLocal : ReactiveObject
    {
        public CashierFilterLocal()
        {
            // EndDate starts at the current local date and time, time of day included, while
            // StartDate and every other criterion stay null, so a new filter has only an upper
            // date bound.
            EndDate = DateTime.Now;
        }

        #region Props

        [Reactive]
        public DateTime? StartDate { get; set; }

        [Reactive]
        public DateTime? EndDate { get; set; }

        [Reactive]
        public CashierType? CashierType { get; set; }

        [Reactive]
        public TransactionType? TransactionType { get; set; }

        [Reactive]
        public CashierEntityType? EntityType { get; set; }

        [Reactive]
        public BankAccountDto? BankAccount { get; set; }

        [Reactive]
        public CashierNameDto? CashierName { get; set; }

        [Reactive]
        public GetProjectDto? Project { get; set; }

        [Reactive]
        public GetClientDto? Client { get; set; }

        [Reactive]
        public GetSupplierDto? Supplier { get; set; }

        [Reactive]
        public UnitSummaryDto? Unit { get; set; }

        #endregion 
       
    }
}
