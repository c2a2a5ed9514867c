
namespace CytaVex.Modularity;

/// <summary>
/// Published when a property's deal status changes. The status field carries the deal-status
/// string.
/// </summary>
public sealed record PropertyDealChangedEvent(
    Guid PropertyId,
    string PropertyType,
    string PropertyName,
    Guid? ClientId,
    string Status);
