namespace CytaVex.GenericProjects;

public enum GenericProjectStatus
{
    Planned = 0,
    Pending = Planned,
    Waiting = Planned,
    InProgress = 1,
    Completed = 2,
    Closed = 3,
}
