using System;
using System.Collections.ObjectModel;
using CytaVex.Apps.MVVM.Converters;
using CytaVex.Apps.MVVM.Services.Application;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Carriers;
using CytaVex.Chantier;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Chantier.ViewModels;

public sealed class ConstructionTaskRow(ConstructionTaskDto dto) : ReactiveObject
{
    public ConstructionTaskDto Dto { get; } = dto;
    public string Title => Dto.Title;
    public string PhaseName => Dto.PhaseName;
    public bool HasDescription => !string.IsNullOrWhiteSpace(Dto.Description);
    public string Description => Dto.Description ?? string.Empty;

    /// <summary>
    /// A subcontracted task shows the supplier, or an empty string when none is set, never the
    /// "Unassigned" label; only an in-house task falls back to that label.
    /// </summary>
    public string AssigneeName => Dto.IsSubcontracted
        ? (Dto.SupplierName ?? string.Empty)
        : (string.IsNullOrWhiteSpace(Dto.AssigneeName)
            ? LanguageLocalizer.Instance["Unassigned"]
            : Dto.AssigneeName);

    public bool IsSubcontracted => Dto.IsSubcontracted;

    public bool HasSite => !string.IsNullOrWhiteSpace(Dto.SiteName);
    public string SiteName => Dto.SiteName;
    /// <summary>
    /// A task without a carrier is labelled as a standalone site; otherwise the label key comes
    /// from the registry for the carrier kind.
    /// </summary>
    public string SiteOriginLabel => LanguageLocalizer.Instance[
        Dto.Carrier is { } ownerK ? ApplicationServiceProvider.ResolveService<ICarrierRegistry>().KindLabelKeyOf(ownerK.Kind) : "ConstructionSiteStandalone"];
    /// <summary>
    /// Opening the site requires a carrier whose kind maps to an entity type in the registry; a
    /// kind without a type leaves the site label visible but not navigable.
    /// </summary>
    public bool CanOpenSite => Dto.Carrier is { } ownerOk && ApplicationServiceProvider.ResolveService<ICarrierRegistry>().EntityTypeOf(ownerOk.Kind) is not null;
    public bool CanOpenSupplier => Dto.IsSubcontracted && Dto.SupplierId is not null;

    [Reactive] public ConstructionCostDto? Cost { get; set; }

    /// <summary>
    /// Zero-commitment costs count as no cost, while the amount texts still render whenever Cost is
    /// set.
    /// </summary>
    public bool HasCost => Cost is { HasCommitment: true };
    public string CommittedText => Cost is not null ? Money.Exact(Cost.CommittedInclTax) : string.Empty;
    public string InvoicedText => Cost is not null ? Money.Exact(Cost.InvoicedTotal) : string.Empty;
    public string PaidText => Cost is not null ? Money.Exact(Cost.PaidTotal) : string.Empty;

    public CarrierRef? Carrier => Dto.Carrier;
    /// <summary>
    /// Ordering needs a subcontracted, still-open task that has a carrier, plus the purchase-order
    /// creation permission; the permission is checked on each read, not cached.
    /// </summary>
    public bool CanOrder => Dto.IsSubcontracted && Carrier is not null && IsOpen
                            && PermissionConverter.CheckPermission("Permissions.Achats.BonCommande.Create");

    [Reactive] public ObservableCollection<ConstructionOrderDto> Orders { get; set; } = [];
    public bool HasOrders => Orders.Count > 0;

    /// <summary>
    /// Cost is reactive but the properties derived from it are computed, so after changing Cost or
    /// the contents of Orders the caller must call this to refresh the bindings; HasOrders is
    /// included because Orders can change without the property being replaced.
    /// </summary>
    public void RaiseCostChanged()
    {
        this.RaisePropertyChanged(nameof(HasCost));
        this.RaisePropertyChanged(nameof(CommittedText));
        this.RaisePropertyChanged(nameof(InvoicedText));
        this.RaisePropertyChanged(nameof(PaidText));
        this.RaisePropertyChanged(nameof(HasOrders));
    }

    public bool IsOpen => Dto.Status is ConstructionTaskStatus.Todo or ConstructionTaskStatus.InProgress;
    public bool IsTodo => Dto.Status == ConstructionTaskStatus.Todo;

    public bool CanStart => IsTodo;
    public bool CanComplete => IsOpen;
    public bool CanEdit => IsOpen;
    public bool CanCancel => IsOpen;

    public string StartText
        => Dto.StartDate?.ToString("dd/MM/yyyy", LanguageLocalizer.Instance.Culture) ?? "—";

    public string EndText
        => Dto.EndDate?.ToString("dd/MM/yyyy", LanguageLocalizer.Instance.Culture) ?? "—";

    /// <summary>A task left open past its planned end date. Always false for a closed task, so a
    /// completed one is never flagged late.</summary>
    public bool IsOverdue
        => Dto.EndDate is { } end && end.Date < DateTime.Now.Date && IsOpen;

    /// <summary>The end-date colour <strong>resolved in code</strong>. Both values are theme brush entries, so the colour follows a theme
    /// switch.</summary>
    public string EndBrushKey => IsOverdue ? "RedBrush" : "GrayBrush";

    public bool HasCancelReason => !string.IsNullOrWhiteSpace(Dto.CancelReason);
    public string CancelReasonText => Dto.CancelReason ?? string.Empty;

    public bool IsHighPriority => Dto.Priority == ConstructionTaskPriority.High;
    /// <summary>
    /// Key built from the enum name, e.g. High gives "ConstructionTaskPriority_High"; renaming an
    /// enum member needs a matching resource key.
    /// </summary>
    public string PriorityLabel => LanguageLocalizer.Instance[$"ConstructionTaskPriority_{Dto.Priority}"];
    public string StatusLabel => LanguageLocalizer.Instance[$"ConstructionTaskStatus_{Dto.Status}"];

    /// <summary>The row accent key — status-driven (todo grey · in progress blue · done green · otherwise red).
    /// It drives the status badge colours through the shared <see cref="ChipPalette"/>.</summary>
    public string AccentBrushKey => Dto.Status switch
    {
        ConstructionTaskStatus.Todo => "GrayBrush",
        ConstructionTaskStatus.InProgress => "BlueBrush",
        ConstructionTaskStatus.Done => "GreenBrush",
        _ => "RedBrush",
    };

    /// <summary>The <b>soft fill</b> dynamic resource key of the status badge.</summary>
    public string AccentBgKey => ChipPalette.Soft(AccentBrushKey);

    /// <summary>The <b>strong text</b> dynamic resource key of the status badge.</summary>
    public string AccentFgKey => ChipPalette.Strong(AccentBrushKey);

    /// <summary>The <b>soft fill</b> dynamic resource key of the <b>high priority</b> badge (gold family).</summary>
    public string PriorityBgKey => ChipPalette.Soft("GoldBrush");

    /// <summary>The <b>strong text</b> dynamic resource key of the high priority badge (gold family).</summary>
    public string PriorityFgKey => ChipPalette.Strong("GoldBrush");

    [Reactive] public bool IsCancelling { get; set; }
    [Reactive] public string CancelReasonInput { get; set; } = string.Empty;

    /// <summary>Blocked by a predecessor. Hidden when the task is closed — a closed task no longer waits on anything.</summary>
    public bool IsBlocked => Dto.IsBlocked && IsOpen;
    /// <summary>
    /// BlockingTitles is passed as the single format argument.
    /// </summary>
    public string BlockedText
        => string.Format(LanguageLocalizer.Instance["ConstructionTaskBlockedFormat"], Dto.BlockingTitles);

    public bool IsForced => Dto.IsForced;
    /// <summary>
    /// The override date is formatted without the localizer culture, unlike StartText and EndText;
    /// an empty string is returned when no override date exists, even if IsForced is true.
    /// </summary>
    public string ForcedText
        => Dto.DependencyOverrideAt is { } at
            ? string.Format(LanguageLocalizer.Instance["ConstructionTaskForcedFormat"],
                Dto.DependencyOverrideReason, at.ToString("dd/MM/yyyy"), Dto.DependencyOverrideBy)
            : string.Empty;

    /// <summary>The force action is offered only on a blocked, still-open, not-yet-forced task.</summary>
    public bool CanForce => IsBlocked && !IsForced;

    [Reactive] public bool IsForcing { get; set; }
    [Reactive] public string ForceReasonInput { get; set; } = string.Empty;
}
