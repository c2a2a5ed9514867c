/*
 * Backs a read-only warranty detail panel built from a WarrantyOverviewContext. Every label, the
 * countdown and the status colour keys are computed from the DTO on each property read, and
 * nothing is reloaded. Three commands close the panel, open the PV file by id, and open the
 * archive folder path.
 */
#nullable enable

using System;
using System.Threading.Tasks;
using CytaVex.Apps.MVVM.Services.Data;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Apps.MVVM.ViewModels;
using CytaVex.Chantier;
using CytaVex.Files;
using CytaVex.Formatting;
using CytaVex.Helpers;
using CytaVex.Projects.Dtos;
using ReactiveUI;
using Splat;

namespace CytaVex.Modules.Documents.ViewModels;

/// <summary>Ce qu'il faut pour ouvrir la fiche d'une garantie — l'appelant les a déjà en main depuis sa liste.</summary>
public sealed record WarrantyOverviewContext(WarrantyDto Warranty, string CarrierName);

public class WarrantyOverviewViewModel : ViewModelBase
{
    private readonly WarrantyDto _warranty;
    private readonly IFilesService _files;

    public WarrantyOverviewViewModel(IFilesService files, WarrantyOverviewContext context)
    {
        _files   = files;
        _warranty = context.Warranty;
        CarrierName = context.CarrierName;

        // The panel is closed through the sliding content service by this view model's type.
        CloseCommand    = ReactiveCommand.Create(() => SlidingContentService.Instance.CloseSlidingContent<WarrantyOverviewViewModel>());
        OpenPvCommand   = ReactiveCommand.CreateFromTask(OpenPvAsync);
        // The command does nothing without an archive path. The null-forgiving operator on
        // ArchivePath relies on that HasArchive check.
        OpenArchiveCommand = ReactiveCommand.Create(() =>
        {
            // Le dossier sur l'espace partagé — ouvert sur place, dans le gestionnaire du poste.
            if (HasArchive) UrlUtils.OpenUrl(_warranty.ArchivePath!);
        });
    }

    // — Identité —
    public string CarrierName { get; }
    /// <summary>
    /// The Kind enum's name is used directly as the localization key.
    /// </summary>
    public string KindLabel => LanguageLocalizer.Instance[_warranty.Kind.ToString()];

    // — Périmètre —
    public bool   HasScope => !string.IsNullOrWhiteSpace(_warranty.Scope);
    /// <summary>
    /// A whitespace-only Scope makes HasScope false, yet ScopeText still returns that whitespace,
    /// since the dash replaces only null.
    /// </summary>
    public string ScopeText => _warranty.Scope ?? "—";

    // — Dates —
    public string FromText   => FrenchTypography.ShortDate(_warranty.From);
    public string UntilText  => FrenchTypography.ShortDate(_warranty.Until);

    // — Réception —
    public string? ReceptionNumber => _warranty.ReceptionNumber;

    // — Compte à rebours —
    public string RemainingText
    {
        get
        {
            // Whole calendar days are counted against today, evaluated at each read. If Until was
            // 10 days ago, days is -10 and the expired form shows 10. If Until is today, days is 0
            // and the remaining form shows 0.
            int days = (_warranty.Until.Date - DateTime.Today).Days;
            return days < 0
                ? Plural.Sentence(-days, "WarrantyExpiredSinceOne", "WarrantyExpiredSinceMany")
                : Plural.Sentence(days, "WarrantyRemainingOne", "WarrantyRemainingMany");
        }
    }

    /// <summary>
    /// Inactive is checked first, then the 30-day flag before the 60-day flag, so when both flags
    /// are set the 30-day label wins.
    /// </summary>
    public string StatusLabel => LanguageLocalizer.Instance[
        !_warranty.IsActive          ? "WarrantyExpired"
        : _warranty.ExpiresWithin30Days ? "WarrantyExpiring30"
        : _warranty.ExpiresWithin60Days ? "WarrantyExpiring60"
        : "WarrantyActive"];

    /// <summary>
    /// This uses the same precedence as StatusLabel: red for 30 days, gold for 60, green otherwise,
    /// and gray for any inactive warranty.
    /// </summary>
    public string StatusBrushKey => _warranty.IsActive
        ? (_warranty.ExpiresWithin30Days ? "RedBrush" : _warranty.ExpiresWithin60Days ? "GoldBrush" : "GreenBrush")
        : "GrayBrush";
    /// <summary>
    /// The chip background and foreground are derived from the same brush key, so they change
    /// together with the status.
    /// </summary>
    public string StatusBgKey => ChipPalette.Soft(StatusBrushKey);
    public string StatusFgKey => ChipPalette.Strong(StatusBrushKey);

    // — Pièces jointes —
    public bool HasArchive => !string.IsNullOrWhiteSpace(_warranty.ArchivePath);

    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> CloseCommand { get; }
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> OpenPvCommand { get; }
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> OpenArchiveCommand { get; }

    private async Task OpenPvAsync()
    {
        // Without a PV file id nothing happens. If OpenFileById reports failure, a localized alert
        // is shown instead.
        if (_warranty.PvFileId is not { } fileId) return;
        if (!await _files.OpenFileById(fileId))
            await ShowAlertAsync(LanguageLocalizer.Instance["WarrantyPvUnavailable"]);
    }
}
