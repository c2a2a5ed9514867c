/*
 * Flattens one chain into display values for the chain list: names, kind and status labels, a
 * colour key for the status chip, the waiting sentence and a reached-of-total progress text. All
 * of them are computed once in the constructor, so a changed chain needs a new row. Completed and
 * closed chains take their colour from their status alone, and among the rest a critical chain is
 * red even when it is also late.
 */
using System.Linq;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Legal;
using ReactiveUI;

namespace CytaVex.Modules.Legal.ViewModels;

/// <summary>
/// A chain in the list: the step it is on, its progress and the colour of its
/// waiting.
/// </summary>
public sealed class LegalChainRow : ReactiveObject
{
  public LegalChainDto Dto { get; }
  public string ApartmentName { get; }
  public string ClientName { get; }
  public string? NotaryName { get; }
  public bool HasNotary { get; }
  public string KindLabel { get; }
  public string StatusLabel { get; }
  public string StatusBrushKey { get; }
  /// <summary>
  /// Soft and strong shades of the same status colour key feed the chip's background and its text.
  /// </summary>
  public string StatusBgKey => ChipPalette.Soft(StatusBrushKey);
  public string StatusFgKey => ChipPalette.Strong(StatusBrushKey);
  public string WaitingText { get; }
  public bool HasWaiting { get; }
  public bool IsLate { get; }
  public string ProgressText { get; }

  public LegalChainRow(LegalChainDto dto)
  {
    Dto = dto;
    ApartmentName = dto.ApartmentName;
    ClientName = dto.ClientName;
    NotaryName = dto.NotaryName;
    HasNotary = dto.NotaryName != null;
    KindLabel = LanguageLocalizer.Instance[dto.Kind == LegalChainKind.VendiCompra ? "LegalKindVsp" : "LegalKindCompleted"];

    // An active chain is labelled by the step it is on, and any other chain by its status name.
    StatusLabel = dto.Status == LegalChainStatus.Active
        ? LanguageLocalizer.Instance[$"LegalStep{dto.CurrentStep?.Kind}"]
        : LanguageLocalizer.Instance[$"LegalChain{dto.Status}"];

    // red once critical, amber once over, blue while in due time, green once sold.
    StatusBrushKey = dto.Status switch
    {
      LegalChainStatus.Completed => "GreenBrush",
      LegalChainStatus.ClosedWithoutOutcome => "GrayBrush",
      _ when dto.IsCritical => "RedBrush",
      _ when dto.IsLate => "GoldBrush",
      _ => "BlueBrush"
    };

    var current = dto.CurrentStep;
    WaitingText = current != null && dto.Status == LegalChainStatus.Active
        ? Plural.Sentence(current.DaysWaiting, "LegalWaitingOne", "LegalWaitingMany")
        : string.Empty;

    // Uses the same condition as WaitingText, so the waiting line shows only for an active chain
    // that has a current step.
    HasWaiting = dto.Status == LegalChainStatus.Active && dto.CurrentStep != null;

    IsLate = dto.IsLate;

    // Counts reached steps against all steps; for example, 3 reached of 7 fills the format with 3
    // and 7.
    ProgressText = string.Format(LanguageLocalizer.Instance["LegalProgressFormat"],
        dto.Steps.Count(step => step.IsReached), dto.Steps.Count);
  }
}
