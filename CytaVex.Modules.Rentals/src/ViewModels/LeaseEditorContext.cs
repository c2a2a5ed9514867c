namespace CytaVex.Modules.Rentals.ViewModels;

using CytaVex.Rentals;

/// <summary>
/// Bag d'éditeur — null = création, sinon mode édition.
/// </summary>
public sealed record LeaseEditorContext(LeaseDto? Edit = null);
