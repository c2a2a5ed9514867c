/*
 * Wraps one model catalog entry as a reactive row for the settings list. The label, description
 * and role text are localized once, in the constructor. Local presence and size change later,
 * through Apply. Setting Presence also raises notifications for every flag derived from it and for
 * the state text, so bound controls refresh together.
 */
using ReactiveUI;
using CytaVex.Ai;
using Localization = CytaVex.Apps.MVVM.Services.Localization.LanguageLocalizer;

namespace CytaVex.Modules.Settings.ViewModels.Tabs.Ai;

/// <summary>
/// Une ligne du catalogue de modèles : ce qu'on peut télécharger, recommandé
/// pour la machine ou non, avec son état local.
/// </summary>
public sealed class CatalogModelRow : ReactiveObject
{
    private EngineModelPresence _presence;
    private bool _isSelected;
    private string _sizeText = string.Empty;

    public CatalogModelRow(LocalAiCatalogEntry entry)
    {
        Entry = entry;
        Label = Localization.Instance[entry.LabelKey];
        Description = Localization.Instance[entry.DescriptionKey];
        // Vision and Embedding each get their own key. Any other role, Conversation included,
        // falls back to the conversation label.
        RoleText = Localization.Instance[entry.Role switch
        {
            LocalAiModelRole.Vision => "AiLocalRoleVision",
            LocalAiModelRole.Embedding => "AiLocalRoleEmbedding",
            _ => "AiLocalRoleConversation"
        }];
    }

    public LocalAiCatalogEntry Entry { get; }
    public string Name => Entry.Name;

    public string Label { get; }
    public string Description { get; }
    public string RoleText { get; }
    public bool IsConversation => Entry.Role == LocalAiModelRole.Conversation;
    public bool IsRecommended => Entry.IsRecommended;

    public EngineModelPresence Presence
    {
        get => _presence;
        private set
        {
            // RaiseAndSetIfChanged notifies only when the value differs. The five raises below run
            // on every set, even when presence is unchanged.
            this.RaiseAndSetIfChanged(ref _presence, value);
            this.RaisePropertyChanged(nameof(IsInstalled));
            this.RaisePropertyChanged(nameof(IsAbsent));
            this.RaisePropertyChanged(nameof(IsUnverified));
            this.RaisePropertyChanged(nameof(CanDownload));
            this.RaisePropertyChanged(nameof(StateText));
        }
    }

    public bool IsInstalled => Presence == EngineModelPresence.Installed;
    public bool IsAbsent => Presence == EngineModelPresence.Missing;
    public bool IsUnverified => Presence == EngineModelPresence.Unknown;
    /// <summary>
    /// Unknown presence still allows a download, because only Installed blocks it.
    /// </summary>
    public bool CanDownload => Presence != EngineModelPresence.Installed;

    /// <summary>
    /// Statut du modèle dans la liste : installé, absent ou à vérifier
    /// (État inconnu ne veut pas dire absent).
    /// </summary>
    public string StateText => Localization.Instance[Presence switch
    {
        EngineModelPresence.Installed => "AiLocalModelInstalled",
        EngineModelPresence.Missing => "AiLocalModelAbsent",
        _ => "AiLocalModelUnverified"
    }];

    public string SizeText
    {
        get => _sizeText;
        private set => this.RaiseAndSetIfChanged(ref _sizeText, value);
    }

    public bool IsSelected
    {
        get => _isSelected;
        // Only code in this assembly can change the selection, and each change still notifies
        // bindings.
        internal set => this.RaiseAndSetIfChanged(ref _isSelected, value);
    }

    /// <summary>Synchronise l'état local du modèle et sa taille.</summary>
    internal void Apply(EngineModelPresence presence, long sizeBytes)
    {
        Presence = presence;
        // The size is formatted by reusing EngineModelRow's SizeText for this name and byte count.
        // For Missing or Unknown the text is cleared, so a size from an earlier Apply does not
        // linger.
        SizeText = presence == EngineModelPresence.Installed
            ? new EngineModelRow(new LocalAiModel(Name, sizeBytes)).SizeText
            : string.Empty;
    }
}
