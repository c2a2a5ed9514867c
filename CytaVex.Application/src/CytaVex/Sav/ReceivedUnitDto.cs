using System;

namespace CytaVex.Sav
{
    /// <summary>
    /// One vendible ordered unit a client confirmed as received at delivery — message projection carried
    /// by <c>ClientDeliveryReceivedMessage</c> to the cross-module listeners. The created SAV's collective
    /// state points are this set's <c>Id</c>s (trigger-neutral: the triggers derive from these same units
    /// once recorded in the defect).
    /// </summary>
    public sealed class ReceivedUnitDto
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Label starts empty rather than null, so a sender that sets none yields an empty label.
        /// </summary>
        public String Label { get; set; } = String.Empty;
    }
}
