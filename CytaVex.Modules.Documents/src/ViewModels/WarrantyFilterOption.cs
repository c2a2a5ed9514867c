namespace CytaVex.Modules.Documents.ViewModels;

/// <summary>
/// A choice in the warranty lists' status filter. <c>Value</c> is what the
/// list matches on; <c>Label</c> is what the selector shows.
/// </summary>
public sealed record WarrantyFilterOption(string Value, string Label);
