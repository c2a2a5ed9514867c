using CytaVex.Apps.MVVM.Services.Localization;

namespace CytaVex.Modules.Settings.ViewModels;

/// <summary>
/// A settings section that failed to load or save.
/// </summary>
public sealed record SettingsSectionFailure(string Title)
{
    /// <summary>
    /// Fills the localized format's first placeholder with Title.
    /// </summary>
    public override string ToString() =>
        string.Format(LanguageLocalizer.Instance["SettingsSectionFailedFormat"], Title);
}
