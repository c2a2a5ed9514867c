
namespace CytaVex.Modularity;

/// <summary>
/// Published when an appointment is cancelled.
/// </summary>
public sealed record AppointmentCancelledEvent(
    Guid AppointmentId,
    Guid? ClientId,
    DateTime BeginTime,
    string Description);
