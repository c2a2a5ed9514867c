using CytaVex.Accounting;

namespace CytaVex.Modules.Accounting.ViewModels;

/// <summary>Opens the fixed-asset editor; a null Edit means a new asset.</summary>
public sealed record FixedAssetEditorContext(FixedAssetDto? Edit);
