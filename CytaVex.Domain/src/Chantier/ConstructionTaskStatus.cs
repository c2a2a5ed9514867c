/*
 * States of a construction task; the aliases share their numeric values.
 */
namespace CytaVex.Chantier;

public enum ConstructionTaskStatus
{
    Todo = 0,
    Open = Todo,
    Pending = Todo,
    InProgress = 1,
    Done = 2,
    Completed = Done,
    Cancelled = 3,
}
