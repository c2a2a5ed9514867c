using System;
using CytaVex.Apps.MVVM.Helpers;
using CytaVex.Apps.MVVM.Services.Localization;
using CytaVex.Apps.MVVM.Services.Logging;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Modules.Settings.ViewModels;

/// <summary>
/// Une section de configuration exposée par un module : son menu, son icône
/// et le <c>ViewModel</c> qui porte la logique. Le ViewModel est construit
/// paresseusement — une section jamais ouverte ne crée pas le sien.
/// </summary>
public sealed class SettingsSection : ReactiveObject
{
    /// <summary>
    /// Stays null until the factory returns; only the ViewModel getter assigns it, so a failed
    /// build leaves it null.
    /// </summary>
    private object? _viewModel;

    /// <summary>Clé du titre (libellé traduit).</summary>
    public required string TitleKey { get; init; }

    /// <summary>Clé d'une phrase décrivant la section.</summary>
    public required string DescriptionKey { get; init; }

    /// <summary>
    /// Clé de la ressource d'icône Avalonia — résolue dans le thème, ce qui
    /// permet de recolorer les icônes et d'en installer d'autres.
    /// </summary>
    public required string IconKey { get; init; }

    /// <summary>Clé du groupe dans le menu des paramètres.</summary>
    public required string GroupKey { get; init; }

    /// <summary>Permission requise pour voir la section ; <c>null</c> : aucune.</summary>
    public string? RequiredPermission { get; init; }

    /// <summary>Conditions supplémentaires pour afficher la section.</summary>
    public Func<bool>? IsAvailable { get; init; }

    /// <summary>Usine du ViewModel ; appelée à la première ouverture de la section.</summary>
    public required Func<object> ViewModelFactory { get; init; }

    /// <summary>Titre localisé — résolu au moment de l'affichage.</summary>
    public string Title => LanguageLocalizer.Instance[TitleKey];

    /// <summary>Description localisée — résolue au moment de l'affichage.</summary>
    public string Description => LanguageLocalizer.Instance[DescriptionKey];

    /// <summary>Groupe localisé — résolu au moment de l'affichage.</summary>
    public string Group => LanguageLocalizer.Instance[GroupKey];

    /// <summary>Ressource d'icône résolue dans le thème actif.</summary>
    public object? Icon => Avalonia.Application.Current?.TryGetResource(IconKey, null, out var resource) == true ? resource : null;

    /// <summary>Vrai si la section est celle actuellement affichée.</summary>
    [Reactive]
    public bool IsSelected { get; set; }

    /// <summary>
    /// ViewModel de la section, créé à l'accès. Une construction qui échoue
    /// ne prive pas l'écran des autres sections : celle-ci est remplacée par
    /// un ViewModel qui en affiche la cause.
    /// </summary>
    public object ViewModel
    {
        get
        {
            // Once built, the same instance is returned and the factory is never called again.
            if (_viewModel is not null)
            {
                return _viewModel;
            }

            try
            {
                // If the factory throws, nothing is stored here.
                _viewModel = ViewModelFactory();
            }
            catch (Exception ex)
            {
                // Logs the key rather than the translated title, so the entry reads the same
                // whatever the culture.
                AppLog.Error(ex, "Construction de la section {Section}", TitleKey);
                // The failure page is not cached, so the next access calls the factory again and
                // logs again. CreatedViewModel stays null, and culture changes skip this section.
                return new SettingsSectionFailure(Title);
            }

            return _viewModel;
        }
    }

    /// <summary>
    /// ViewModel de la section s'il a été créé — jamais de construction en
    /// diffusant. Sert à propager un changement de culture aux seules
    /// sections déjà construites.
    /// </summary>
    public object? CreatedViewModel => _viewModel;

    /// <summary>Vrai si la section répond à la recherche du menu.</summary>
    public bool Matches(string? search) =>
        SearchText.Matches(Title, search) || SearchText.Matches(Description, search);
}
