
namespace CytaVex.Modularity;

/// <summary>
/// Published when an appointment has reached a final status, carried in <see cref="Status"/>.
/// </summary>
public sealed record AppointmentOutcomeEvent(
    Guid AppointmentId,
    Guid? ClientId,
    DateTime BeginTime,
    string Description,
    string Status);
