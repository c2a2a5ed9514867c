/*
 * Immutable result pairing a reading need with an optional reason.
 */
namespace CytaVex.Ai;

/// <summary>
/// Record equality compares both Need and Reason, which defaults to null.
/// </summary>
public sealed record DocumentReadingCheck(DocumentReadingNeed Need, string? Reason = null);
