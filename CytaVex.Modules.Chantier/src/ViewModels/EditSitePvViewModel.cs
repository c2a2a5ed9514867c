using CytaVex.Carriers;
using CytaVex.Chantier;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Chantier.ViewModels;

/// <summary>Opens the site meeting report editor for a site, optionally on an existing report.</summary>
public sealed record SitePvEditorContext(CarrierRef Site, SitePvDto? Edit);

/// <summary>
/// A point of a site meeting report. A point can be flagged as a decision.
/// </summary>
public sealed class PvPointInput : ReactiveObject
{
    /// <summary>
    /// Text starts empty so the bound text is never null; a new point is not a decision.
    /// </summary>
    public PvPointInput()
    {
        Text = string.Empty;
    }

    [Reactive] public string Text { get; set; }
    [Reactive] public bool IsDecision { get; set; }
}
