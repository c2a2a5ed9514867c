namespace CytaVex.Apps.Module.Clients.Services;

/// <summary>
/// Immutable input carrying every parameter needed to register a new client.
/// </summary>
public record NewClientRequest(
    string FirstName,
    string LastName,
    string PhoneNumber,
    DateTime? DateOfBirth,
    string? Country,
    string? City);
