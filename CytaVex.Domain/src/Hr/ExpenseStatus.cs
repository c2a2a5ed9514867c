namespace CytaVex.Hr;

public enum ExpenseStatus
{
    Submitted = 0,
    Approved = 1,
    Rejected = 2,
    Reimbursed = 3,
    Declared = 4,
    Validated = Approved,
    Refunded = Reimbursed,
    Paid = Reimbursed,
}
