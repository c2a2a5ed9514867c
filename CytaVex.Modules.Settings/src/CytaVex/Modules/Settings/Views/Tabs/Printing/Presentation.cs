using CytaVex.Apps.MVVM.Services.Localization;

namespace CytaVex.Modules.Settings.Views.Tabs.Printing;

/// <summary>The language-dependent value the editor's texts are bound again on (see LanguageRebind).</summary>
internal static class Presentation
{
    public static string LanguageValue => LanguageLocalizer.Instance.Language;
}
