using System;
using CytaVex.Crm;

namespace CytaVex.Apps.Module.Crm.ViewModels;

/// <summary>
/// Context the deal editor was opened with.
/// </summary>
/// <param name="Edit">The deal to edit; null creates a new one.</param>
/// <param name="PresetClientId">The client a new deal is opened from.</param>
public sealed record DealEditorContext(DealDto? Edit = null, Guid? PresetClientId = null);
