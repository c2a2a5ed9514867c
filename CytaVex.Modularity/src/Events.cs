namespace CytaVex.Modularity;

/// <summary>
/// Raised after a client was successfully persisted. Lets other features react without referencing
/// the Clients feature's view-model or a concrete context type.
/// </summary>
public sealed record ClientCreatedEvent(Guid ClientId, string FullName);

/// <summary>
/// Raised after a property row was successfully persisted. <paramref name="ClientId"/> is its
/// owner — <c>null</c> when the row has none.
/// </summary>
public sealed record PaymentSavedEvent(Guid PropertyId, string PropertyType, Guid? ClientId);

/// <summary>
/// Raised by any module when <paramref name="Count"/> of the page hosted by
/// <paramref name="PageViewModelType"/> (e.g. <c>MainAssetVM</c>, <c>MainContractVM</c>) changed,
/// so the desktop shell can update the matching menu badge.
/// </summary>
public sealed record MenuBadgeChangedEvent(Type PageViewModelType, int Count, Type Source);

/// <summary>
/// Raised after statistics were recomputed; listeners use it to refresh derived data.
/// </summary>
public sealed record StatisticsChangedEvent(Guid? ProjectId, Guid? ClientId);
