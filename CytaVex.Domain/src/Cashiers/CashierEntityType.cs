namespace CytaVex.Cashiers;

public enum CashierEntityType
{
    Undefined = 0,
    Client = 1,
    Supplier = 2,
    Employee = 3,
    Unit = 4,
    Buyer = 5,
    TenantPayment = 6,
    Expense = 7,
    ScheduleApartment = 8,

    // Other names the callers give the same values.
    Suppliers = Supplier,
    Customer = Client,
}
