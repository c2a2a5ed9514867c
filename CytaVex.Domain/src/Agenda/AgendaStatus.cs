/*
 * Seven agenda states, stored as fixed values from Pending 0 to Cancelled 6.
 */
namespace CytaVex.Agenda;

public enum AgendaStatus
{
    Pending = 0,
    Proposal = 1,
    Confirmed = 2,
    Completed = 3,
    NotCompleted = 4,
    Missed = 5,
    Cancelled = 6,
}
