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

        // The same modules under the names the screens and services use (same stored values).
        Projects = Project,
        Clients = Contact,
        Client = Contact,
        Suppliers = Supplier,
        Employees = Employee,
        Employe = Employee,
        Hr = Employee,
        Invoices = Invoice,
        Accounting = Invoice,
        Leases = Lease,
        Rental = Lease,
        Rentals = Lease,
        Locations = Lease,
        Units = Unit,
        Property = Unit,
        Reserves = Reserve,
        Chantier = Phase,
    }
}
