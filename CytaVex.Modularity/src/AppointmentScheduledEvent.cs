
namespace CytaVex.Modularity;

/// <summary>
/// Published when a new appointment has been created.
/// </summary>
public sealed record AppointmentScheduledEvent(
    Guid AppointmentId,
    Guid? ClientId,
    DateTime BeginTime,
    string Description);
