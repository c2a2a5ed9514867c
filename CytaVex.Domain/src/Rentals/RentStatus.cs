/*
 * Rent payment states; the French and short names alias Due, PartiallyPaid and Paid.
 */
namespace CytaVex.Rentals;

public enum RentStatus
{
    Due = 0,
    PartiallyPaid = 1,
    Paid = 2,
    Cancelled = 3,
    Unpaid = Due,
    Partial = PartiallyPaid,
    Partiellement = PartiallyPaid,
    Paye = Paid,
    Payee = Paid,
}
