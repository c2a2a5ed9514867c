/*
 * Wraps purchase DTOs in read-only row objects for list and dialog bindings to read. Each row
 * keeps its DTO and computes display text, status flags and permission-gated action flags on every
 * read, caching nothing. Labels come from the shared localizer and amounts go through Money.Exact.
 * Each status maps to a brush key, which ChipPalette turns into soft background and strong
 * foreground keys. The option records pair an enum value with a localized label.
 */
using System.Collections.Generic;
using System.Linq;
using CytaVex.Apps.MVVM.Converters;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Purchases;

namespace CytaVex.Modules.Purchases.ViewModels;

/// <summary>One value/label pair for the purchase-order status filter.</summary>
public sealed record StatusOption(PurchaseOrderStatus? Value, string Label);

/// <summary>The retention bases offered in the work situation dialogs — a fixed two-item list.</summary>
public sealed record RetentionBasisOption(RetentionBasis Value, string Label)
{
    /// <summary>
    /// Returns the shared instance from All whose value matches; First throws when no entry
    /// matches, so a new RetentionBasis member needs its own entry in All.
    /// </summary>
    public static RetentionBasisOption Of(RetentionBasis basis) =>
        All.First(option => option.Value == basis);

    /// <summary>
    /// Built once when the type initializes, so both labels keep the text the localizer gave at
    /// that moment and a later language switch does not relabel them.
    /// </summary>
    public static IReadOnlyList<RetentionBasisOption> All { get; } =
    [
        new RetentionBasisOption(RetentionBasis.InclTax, LanguageLocalizer.Instance["RetentionBasisInclTax"]),
        new RetentionBasisOption(RetentionBasis.ExclTax, LanguageLocalizer.Instance["RetentionBasisExclTax"])
    ];
}

/// <summary>A work situation, as a row draws it.</summary>
public sealed class WorkSituationRow
{
    public WorkSituationRow(WorkSituationDto dto)
    {
        Dto = dto;
    }

    public WorkSituationDto Dto { get; }

    /// <summary>
    /// A rectificative situation shows "n°", its number and a dash before the trimmed cumulative
    /// percent; any other situation shows only the formatted percent.
    /// </summary>
    public string Title =>
        Dto.IsRectificative
            ? "n°" + Dto.Number + " — " + Percent.Format(Dto.CumulativePercent, 2).TrimEnd()
            : Percent.Format(Dto.CumulativePercent, 2);

    /// <summary>
    /// Uses the localizer's culture, so the abbreviated month name follows the interface language.
    /// </summary>
    public string DateText => Dto.Date.ToString("dd MMM yyyy", LanguageLocalizer.Instance.Culture);

    public string AmountText => Money.Exact(Dto.Amount);

    public string RetentionText => Money.Exact(Dto.Retention);

    public string NetText => Money.Exact(Dto.NetPayable);

    public bool IsDraft => Dto.Status == WorkSituationStatus.Draft;

    /// <summary>
    /// Both the draft status and the permission are checked again on each read, so the result
    /// follows status changes and permission changes.
    /// </summary>
    public bool CanValidate => IsDraft && PermissionConverter.CheckPermission("Permissions.Achats.BonCommande.Update");

    public bool CanDelete => IsDraft && PermissionConverter.CheckPermission("Permissions.Achats.BonCommande.Delete");

    public bool IsPending => Dto.Status == WorkSituationStatus.Pending;

    public bool IsRectificative => Dto.IsRectificative;

    /// <summary>The reason of a rectificative situation; shown only when there is one.</summary>
    public string Reason => Dto.Reason;

    public bool HasReason => !string.IsNullOrWhiteSpace(Dto.Reason);

    /// <summary>
    /// The resource key is "SitStatus" plus the enum member's name, so every WorkSituationStatus
    /// member needs a matching entry, and renaming a member changes its key.
    /// </summary>
    public string StatusLabel => LanguageLocalizer.Instance["SitStatus" + Dto.Status];

    /// <summary>
    /// Any status other than Draft or Pending falls to green.
    /// </summary>
    public string AccentBrushKey => Dto.Status switch
    {
        WorkSituationStatus.Draft => "GrayBrush",
        WorkSituationStatus.Pending => "GoldBrush",
        _ => "GreenBrush"
    };

    /// <summary>
    /// Both chip keys derive from AccentBrushKey, so editing the switch recolours the background
    /// and foreground together.
    /// </summary>
    public string AccentBgKey => ChipPalette.Soft(AccentBrushKey);

    public string AccentFgKey => ChipPalette.Strong(AccentBrushKey);
}

/// <summary>One purchase order, as the list draws it.</summary>
public sealed partial class PurchaseOrderRow
{
    public PurchaseOrderRow(PurchaseOrderDto dto)
    {
        Dto = dto;
    }

    public PurchaseOrderDto Dto { get; }

    /// <summary>
    /// A null or empty number shows as an em dash instead of blank.
    /// </summary>
    public string Number => string.IsNullOrEmpty(Dto.Number) ? "—" : Dto.Number;

    public string Subject => Dto.Subject;

    public string SupplierName => Dto.SupplierName ?? string.Empty;

    /// <summary>The project the order belongs to.</summary>
    public string ProjectName => Dto.ProjectName ?? string.Empty;

    /// <summary>The PO's phase/task name, or "—" when unallocated.</summary>
    public string PhaseName => string.IsNullOrEmpty(Dto.AllocationName) ? "—" : Dto.AllocationName!;

    /// <summary>
    /// Allocation is allowed in every status except Cancelled, drafts included, provided the Update
    /// permission is held.
    /// </summary>
    public bool CanAllocate =>
        Dto.Status != PurchaseOrderStatus.Cancelled && PermissionConverter.CheckPermission("Permissions.Achats.BonCommande.Update");

    /// <summary>
    /// Prefers the sent date and falls back to the creation time when the order has not been sent.
    /// </summary>
    public string DateText =>
        (Dto.SentAt ?? Dto.CreationTime).ToString("dd MMM yyyy", LanguageLocalizer.Instance.Culture);

    public string TotalText => Money.Exact(Dto.TotalInclTax);

    /// <summary>Whether this order amends an earlier one.</summary>
    public bool IsAmendment => Dto.AmendmentOfId is not null;

    /// <summary>
    /// When the earlier order's number is missing, the label is followed by an em dash.
    /// </summary>
    public string AmendmentText => IsAmendment
        ? LanguageLocalizer.Instance["PoAmendmentOf"] + " " + (Dto.AmendmentOfNumber ?? "—")
        : string.Empty;

    /// <summary>Whether amendments exist — the row then shows their summary underneath.</summary>
    public bool HasAmendments => Dto.AmendmentNumbers.Count > 0;

    /// <summary>The amendments summary (count and cumulated total), shown on orders that
    ///     have amendments — empty otherwise.</summary>
    public string AmendmentsSummary => HasAmendments
        ? string.Format(LanguageLocalizer.Instance["PoAmendmentsSummaryFormat"],
            Plural.Format(Dto.AmendmentNumbers.Count, "CountAmendmentOne", "CountAmendmentMany"),
            Money.Exact(Dto.CumulatedTotalInclTax))
        : string.Empty;

    public bool IsDraft => Dto.Status == PurchaseOrderStatus.Draft;

    public bool IsPendingApproval => Dto.Status == PurchaseOrderStatus.PendingApproval;

    public bool CanSend => IsDraft && PermissionConverter.CheckPermission("Permissions.Achats.BonCommande.Update");

    public bool CanEdit => IsDraft && PermissionConverter.CheckPermission("Permissions.Achats.BonCommande.Create");

    public bool CanDelete => IsDraft && PermissionConverter.CheckPermission("Permissions.Achats.BonCommande.Delete");

    /// <summary>
    /// Only the status is checked here, with no permission test, unlike the other action flags.
    /// </summary>
    public bool CanEvaluate =>
        Dto.Status is PurchaseOrderStatus.Committed or PurchaseOrderStatus.PartiallyInvoiced
            or PurchaseOrderStatus.FullyInvoiced;

    /// <summary>
    /// Drafts, pending orders, committed orders and partially invoiced orders can all be cancelled;
    /// only Cancelled and FullyInvoiced cannot.
    /// </summary>
    public bool CanCancel =>
        Dto.Status is not PurchaseOrderStatus.Cancelled and not PurchaseOrderStatus.FullyInvoiced
        && PermissionConverter.CheckPermission("Permissions.Achats.BonCommande.Update");

    /// <summary>True once the order has been committed, by the domain's own rule.</summary>
    public bool IsCommitted => PurchaseOrder.IsCommittedStatus(Dto.Status);

    /// <summary>
    /// Requires the Create permission, the same one as CanEdit, while CanSend requires Update.
    /// </summary>
    public bool CanAmend =>
        IsCommitted && PermissionConverter.CheckPermission("Permissions.Achats.BonCommande.Create");

    /// <summary>
    /// Situations follow the same statuses as IsCommitted.
    /// </summary>
    public bool CanHaveSituations => IsCommitted;

    /// <summary>
    /// The key is "PoStatus" plus the enum name, so each PurchaseOrderStatus member needs a
    /// resource entry.
    /// </summary>
    public string StatusLabel => LanguageLocalizer.Instance["PoStatus" + Dto.Status];

    /// <summary>
    /// PartiallyInvoiced shares gold with PendingApproval, and every unlisted status, Cancelled
    /// included, is red.
    /// </summary>
    public string AccentBrushKey => Dto.Status switch
    {
        PurchaseOrderStatus.Draft => "GrayBrush",
        PurchaseOrderStatus.PendingApproval => "GoldBrush",
        PurchaseOrderStatus.Committed => "BlueBrush",
        PurchaseOrderStatus.PartiallyInvoiced => "GoldBrush",
        PurchaseOrderStatus.FullyInvoiced => "GreenBrush",
        _ => "RedBrush"
    };

    public string AccentBgKey => ChipPalette.Soft(AccentBrushKey);

    public string AccentFgKey => ChipPalette.Strong(AccentBrushKey);
}
