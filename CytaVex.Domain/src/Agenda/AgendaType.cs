/*
 * Agenda entry kinds. RendezVous shares MeetingAppointment's value 1, so the two always compare
 * equal.
 */
namespace CytaVex.Agenda;

public enum AgendaType
{
    Other = 0,
    MeetingAppointment = 1,
    RendezVous = MeetingAppointment,
    VisitProject = 2,
    DeskVisit = 3,
    FollowUp = 4,
    Payment = 5,
    SAV = 6,
    Technical = 7,
    Absence = 8,
    Holiday = 9,
}
