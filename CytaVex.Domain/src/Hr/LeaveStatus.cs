namespace CytaVex.Hr;

public enum LeaveStatus
{
    Pending = 0,
    Approved = 1,
    Rejected = 2,
    Cancelled = 3,
    Refused = Rejected,
}
