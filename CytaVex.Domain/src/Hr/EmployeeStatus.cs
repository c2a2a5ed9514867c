namespace CytaVex.Hr;

public enum EmployeeStatus
{
    Active = 0,
    OnTrial = 1,
    Suspended = 2,
    Exited = 3,
    Pending = 4,
    Departed = Exited,
    Resigned = Exited,
    Left = Exited,
}
