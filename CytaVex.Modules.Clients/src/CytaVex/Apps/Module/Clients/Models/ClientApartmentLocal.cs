/*
 * Holds the bindable state of one apartment entry: its name, block and floor counts, total
 * payment, and the amount and date of the next payment. Each setter goes through
 * RaiseAndSetIfChanged, so bound views are told of a change only when the new value differs from
 * the stored one. Nothing is checked or derived here, and callers fill every field.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;

namespace cytaVex.apps.Module.Clients.Models
{
    public class ClientApartmentLocal : ReactiveObject
    {
        private string _appartmentName;
        private int _blockCount;
        private int _floorCount;
        private int _totalPayment;
        private int _nextPayment;
        /// <summary>
        /// Stays at DateTime.MinValue until a date is assigned.
        /// </summary>
        private DateTime _nextPaymentDate;

        [Reactive]
        public string AppartmentName
        {
            get => _appartmentName;
            set => this.RaiseAndSetIfChanged(ref _appartmentName, value);
        }

        [Reactive]
        public int BlockCount
        {
            get => _blockCount;
            set => this.RaiseAndSetIfChanged(ref _blockCount, value);
        }

        [Reactive]
        public int FloorCount
        {
            get => _floorCount;
            set => this.RaiseAndSetIfChanged(ref _floorCount, value);
        }

        [Reactive]
        public int TotalPayment
        {
            get => _totalPayment;
            set => this.RaiseAndSetIfChanged(ref _totalPayment, value);
        }

        [Reactive]
        public int NextPayment
        {
            get => _nextPayment;
            set => this.RaiseAndSetIfChanged(ref _nextPayment, value);
        }

        [Reactive]
        public DateTime NextPaymentDate
        {
            get => _nextPaymentDate;
            set => this.RaiseAndSetIfChanged(ref _nextPaymentDate, value);
        }

        /// <summary>
        /// Leaves every field at its default: a null name, zero counts and amounts, and
        /// DateTime.MinValue.
        /// </summary>
        public ClientApartmentLocal()
        {
        }
    }
}
