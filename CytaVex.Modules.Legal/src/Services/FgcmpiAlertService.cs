/*
 * Builds home-page notifications for certificates that are either no longer valid today or flagged
 * as expiring soon, ordered from the earliest ValidUntil date. Each notification uses the project
 * name as its title, a localized status message plus the end date as its detail, and opens
 * LegalChainsViewModel.
 */
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Legal;
using CytaVex.Modularity;
using CytaVex.Modules.Legal.ViewModels;

namespace CytaVex.Modules.Legal.Services;

/// <summary>
/// Alertes FGCMPI : attestations expirées ou bientôt périmées, présentées dans les notifications de l’accueil.
/// </summary>
public class FgcmpiAlertService : IShellNotificationProvider
{
    private readonly IFgcmpiService _fgcmpi;

    public FgcmpiAlertService(IFgcmpiService fgcmpi)
    {
        _fgcmpi = fgcmpi;
    }

    public async Task<IReadOnlyList<ShellNotification>> GetNotificationsAsync()
    {
        var loc = LanguageLocalizer.Instance;
        var certificates = await _fgcmpi.GetCertificatesAsync();
        return certificates
            .Where(certificate => !certificate.IsValidToday || certificate.IsExpiringSoon)
            .OrderBy(certificate => certificate.ValidUntil)
            .Select(certificate =>
            {
                var title = certificate.ProjectName;
                // A certificate still valid today only passed the filter by expiring soon, so it
                // gets the expiring-soon text, while every other one gets the expired text.
                var message = loc[certificate.IsValidToday ? "FgcmpiExpiringSoonAlert" : "FgcmpiExpiredAlert"];
                // The date uses the localizer's culture with a fixed day/month/year pattern, e.g.
                // 05/03/2025.
                var detail = certificate.ValidUntil.ToString("dd/MM/yyyy", loc.Culture);
                return new ShellNotification(title, Detail: message + " — " + detail,
                    PageViewModelType: typeof(LegalChainsViewModel));
            })
            .ToList();
    }
}
