
namespace CytaVex.Modularity;

/// <summary>
/// Published when an existing appointment has been changed. <see cref="Rescheduled"/> tells
/// whether its begin time was moved.
/// </summary>
public sealed record AppointmentUpdatedEvent(
    Guid AppointmentId,
    Guid? ClientId,
    DateTime BeginTime,
    string Description,
    bool Rescheduled);
