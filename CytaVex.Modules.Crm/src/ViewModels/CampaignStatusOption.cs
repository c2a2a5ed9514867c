using CytaVex.Crm;

namespace CytaVex.Apps.Module.Crm.ViewModels;

/// <summary>Statut de campagne dans le filtre — null = pas de filtre (= "Toutes").</summary>
public sealed record CampaignStatusOption(EmailCampaignStatus? Value, string Label);
