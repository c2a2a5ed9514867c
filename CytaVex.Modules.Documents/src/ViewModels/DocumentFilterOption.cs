namespace CytaVex.Modules.Documents.ViewModels;

/// <summary>A document-type filter option — the raw lookup value and its display label.</summary>
/// <param name="Value">The raw type value, or <c>null</c> for "all types".</param>
/// <param name="Label">The localized label shown in the filter dropdown.</param>
public sealed record DocumentFilterOption(string? Value, string Label);
