namespace CytaVex.Cashiers;

/// <summary>
/// Date rules for presenting a cheque at the bank, computed from its due
/// date and today.
/// </summary>
public static class ChequePresentation
{
    /// <summary>
    /// Days before the due date from which the cheque may be deposited.
    /// </summary>
    public const int LeadDays = 5;

    /// <summary>
    /// Whether the cheque can be deposited today: no due date captured
    /// means there is nothing to contradict, so the answer is yes;
    /// otherwise today must have reached the deposit window.
    /// </summary>
    public static bool IsPresentable(DateTime? dueDate, DateTime today)
    {
        // With LeadDays 5 and a due date of the 20th, deposit is allowed from the 15th onwards.
        return dueDate is not { } due || due.Date.AddDays(-LeadDays) <= today.Date;
    }

    /// <summary>
    /// Days from today until the due date; negative once the due date
    /// has passed, null when no due date is captured.
    /// </summary>
    public static int? DaysUntilDue(DateTime? dueDate, DateTime today)
    {
        // Time of day is dropped on both sides, so a due date later today still gives 0.
        return dueDate is not { } due ? null : (int)(due.Date - today.Date).TotalDays;
    }

    /// <summary>
    /// Whether the cheque's due date has already passed.
    /// </summary>
    public static bool IsOverdue(DateTime? dueDate, DateTime today)
    {
        // A cheque due today is not yet overdue.
        return dueDate is { } due && due.Date < today.Date;
    }
}
