using ReactiveUI;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Theming;
using CytaVex.Crm;

namespace CytaVex.Apps.Module.Crm.ViewModels;

/// <summary>
/// Vue d'un destinataire du tableau de livraison d'une campagne : nom,
/// e-mail, statut de l'envoi et sa cause éventuelle en cas d'échec. La
/// vue lie des propriétés simples, jamais le DTO du Domain directement.
/// </summary>
public sealed class CampaignRecipientRow : ReactiveObject
{
    public CampaignRecipientRow(CampaignRecipientDto dto) => Dto = dto;

    public CampaignRecipientDto Dto { get; }

    public string ClientName => Dto.ClientName;

    /// <summary>
    /// The null-forgiving operator is safe here because blank and null addresses are replaced by
    /// "—" above.
    /// </summary>
    public string Email => string.IsNullOrWhiteSpace(Dto.Email) ? "—" : Dto.Email!;

    /// <summary>
    /// The key is built from the enum name, so every status needs a matching resource.
    /// </summary>
    public string StatusLabel => LanguageLocalizer.Instance[
        "CampaignRecipientStatus_" + Dto.Status];

    /// <summary>
    /// Une cause d'erreur est renseignée pour ce destinataire.
    /// </summary>
    public bool HasError => !string.IsNullOrWhiteSpace(Dto.Error);

    public string ErrorText => LanguageLocalizer.Instance[Dto.Error];

    /// <summary>
    /// Any status not listed is shown grey.
    /// </summary>
    public string StatusBrushKey => Dto.Status switch
    {
        CampaignRecipientStatus.Sent => "GreenBrush",
        CampaignRecipientStatus.Failed => "RedBrush",
        CampaignRecipientStatus.Pending => "BlueBrush",
        _ => "GrayBrush",
    };

    public string StatusBgKey => ChipPalette.Soft(StatusBrushKey);

    public string StatusFgKey => ChipPalette.Strong(StatusBrushKey);
}
