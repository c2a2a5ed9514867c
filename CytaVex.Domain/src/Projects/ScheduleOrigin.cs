namespace CytaVex.Projects;

/// <summary>
/// Who created an instalment: the sales agent's plan or a counter (cashier) payment.
/// </summary>
public enum ScheduleOrigin
{
    Agent = 0,
    Counter = 1,
}
