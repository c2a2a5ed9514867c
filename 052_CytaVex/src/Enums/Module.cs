namespace CytaVex.Enums
{
    public enum Module
    {
        Project,
        Contact,
        Supplier,
        Cashier,
        Employee,
        Company,
        Settings,

        // Modules added after the initial backfill. Append only, never reorder, the
        // numeric value is stored and other identifiers mirror it.
        Invoice,
        /// <summary>
        /// Each entry here must stay at its position; insert nothing above them.
        /// </summary>
        Lease,
        Unit,
        Reserve,
        Phase,
        Listing,
    }
}
