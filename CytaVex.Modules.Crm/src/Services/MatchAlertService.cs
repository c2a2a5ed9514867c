using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Crm;
using CytaVex.Modularity;

namespace CytaVex.Apps.Module.Crm.Services;

/// <summary>
/// Alertes « radar matching » : contacts ayant au moins un bien au seuil fort du moteur
/// de matching pondéré (score + motifs). Remonte à l'ouverture de la page d'accueil.
/// </summary>
public class MatchAlertService : IShellNotificationProvider
{
    /// <summary>
    /// Only contacts with at least one property matching at 80 or more are reported, and at most 10
    /// of them.
    /// </summary>
    private const int AlertThreshold = 80;
    private const int MaxAlerts = 10;

    private readonly IPropertyMatchingAppService _matching;

    public MatchAlertService(IPropertyMatchingAppService matching)
    {
        _matching = matching;
    }

    public async Task<IReadOnlyList<ShellNotification>> GetNotificationsAsync()
    {
        var loc = LanguageLocalizer.Instance;
        var alerts = await _matching.FindStrongMatchesAsync(AlertThreshold, MaxAlerts);
        // One notification per contact: the full name as title, the match count with a localized
        // label, and the best property's name.
        return alerts
            .Select(a => new ShellNotification(a.FullName, $"{a.MatchCount} {loc["MatchingProperties"]}", a.TopPropertyName))
            .ToList();
    }
}
