using ReactiveUI;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Crm;

namespace CytaVex.Apps.Module.Crm.ViewModels;

/// <summary>
/// Vue d'une campagne dans la liste : statut, objet, envoyé/envois/échecs.
/// La liste lie des propriétés simples — la vue ne reçoit jamais le DTO du
/// Domain directement.
/// </summary>
public sealed class CampaignRow : ReactiveObject
{
    public CampaignRow(EmailCampaignDto dto) => Dto = dto;

    public EmailCampaignDto Dto { get; }

    public Guid Id => Dto.Id;

    public string Name => Dto.Name;

    public string Subject => Dto.Subject;

    public bool IsDraft => Dto.Status == EmailCampaignStatus.Draft;

    public bool IsSent => Dto.Status == EmailCampaignStatus.Sent;

    /// <summary>
    /// Envoi interrompu : l'envoyer le reprend.
    /// </summary>
    public bool IsPaused => Dto.Status == EmailCampaignStatus.Paused;

    public bool HasFailures => Dto.FailedCount > 0;

    public string StatusLabel => LanguageLocalizer.Instance[
        "EmailCampaignStatus_" + Dto.Status];

    public string SentAtText => Dto.SentAt is { } at
        ? at.ToString("dd/MM/yyyy HH:mm", LanguageLocalizer.Instance.Culture)
        : "—";

    /// <summary>« N envoyés · M échecs » une fois la campagne expédiée.</summary>
    public string OutcomeText
    {
        get
        {
            // Only drafts get the "not sent" label. Sending and paused campaigns show their counts
            // so far.
            if (IsDraft)
            {
                return LanguageLocalizer.Instance["CampaignNotSentYet"];
            }
            var loc = LanguageLocalizer.Instance;
            // The sent count always appears, even at zero. Skipped and failed counts appear only
            // when positive, e.g. 40 sent, 0 skipped, 2 failed gives "40 <sent> · 2 <failed>".
            var parts = new List<string> { $"{Dto.SentCount} {loc["CampaignSentCount"]}" };
            if (Dto.SkippedCount > 0)
            {
                parts.Add($"{Dto.SkippedCount} {loc["CampaignSkippedCount"]}");
            }
            if (Dto.FailedCount > 0)
            {
                parts.Add($"{Dto.FailedCount} {loc["CampaignFailedCount"]}");
            }
            return string.Join(" · ", parts);
        }
    }

    /// <summary>
    /// The default arm covers Sent and any other status: gold when something failed, otherwise
    /// green.
    /// </summary>
    public string StatusBrushKey => Dto.Status switch
    {
        EmailCampaignStatus.Draft => "GrayBrush",
        EmailCampaignStatus.Sending => "BlueBrush",
        EmailCampaignStatus.Paused => "GoldBrush",
        _ => HasFailures ? "GoldBrush" : "GreenBrush",
    };

    public string StatusBgKey => ChipPalette.Soft(StatusBrushKey);

    public string StatusFgKey => ChipPalette.Strong(StatusBrushKey);
}
