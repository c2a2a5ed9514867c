using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Crm;

namespace CytaVex.Apps.Module.Clients.ViewModels.Overview.Tabs;

/// <summary>
/// One row in the per-client deals card. Pre-formats the lines the row needs so
/// the XAML isn't bloated with multi-binding strings or relying on a heavy converter
/// per render.
/// </summary>
public sealed class ClientDealRow
{
    /// <summary>
    /// Holds the DTO as given; every text below is recomputed from it on each read.
    /// </summary>
    public ClientDealRow(DealDto dto) { Dto = dto; }

    public DealDto Dto { get; }

    public string Title => Dto.Title;

    /// <summary>
    /// An empty name counts the same as a missing one, so the property line is hidden in both
    /// cases.
    /// </summary>
    public bool HasProperty => !string.IsNullOrEmpty(Dto.PropertyName);
    public string PropertyName => Dto.PropertyName ?? string.Empty;

    /// <summary>
    /// A null, zero or negative amount hides the amount; AmountText still formats null as 0.
    /// </summary>
    public bool HasAmount => Dto.Amount is > 0;
    public string AmountText => Money.Format(Dto.Amount ?? 0m);

    /// <summary>Localized stage label (LanguageLocalizer pulls "DealStage{Stage}").</summary>
    public string StageLabel => LanguageLocalizer.Instance[$"DealStage{Dto.Stage}"];

    /// <summary>
    /// Theme brush key resolved from the stage so each row gets a coloured bar —
    /// Won reads as green, Lost as red, every other stage falls back to gold.
    /// </summary>
    public string AccentBrushKey => Dto.Stage switch
    {
        DealStage.Won       => "GreenBrush",
        DealStage.Lost      => "RedBrush",
        DealStage.Closed    => "GrayBrush",
        DealStage.NewLead   => "BlueBrush",
        _                   => "GoldBrush",
    };

    // The stage chip's tint: a soft backdrop + strong readable text, derived from
    // AccentBrushKey through the shared chip palette.
    public string AccentBgKey => ChipPalette.Soft(AccentBrushKey);
    /// <summary>
    /// Both chip keys derive from AccentBrushKey, so a new stage colour there flows into the chip
    /// tint without further changes.
    /// </summary>
    public string AccentFgKey => ChipPalette.Strong(AccentBrushKey);
}
