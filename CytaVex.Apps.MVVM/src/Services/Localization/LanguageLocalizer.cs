using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Avalonia.Platform;
using Newtonsoft.Json;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace CytaVex.Apps.MVVM.Services.Localization;

/// <summary>
/// Key-based translations loaded from JSON assets and bound through the indexer. Lookup tries the
/// current language, then English, then returns "language:key" (or, for a text with white space,
/// which is no key, the text itself).
/// </summary>
public class LanguageLocalizer : ReactiveObject
{
    public static LanguageLocalizer Instance { get; } = new LanguageLocalizer();

    /// <summary>
    /// Bindings to an indexer listen for these names; raising both refreshes every bound [key]
    /// lookup.
    /// </summary>
    private const string IndexerName = "Item";
    private const string IndexerArrayName = "Item[]";

    private Dictionary<string, string>? _englishLanguageValues;
    private Dictionary<string, string>? _languageValues;

    public LanguageLocalizer()
    {
        Language = "en";
    }

    /// <summary>
    /// Current Language
    /// </summary>
    [Reactive] public string Language { get; set; }

    /// <summary>
    /// The culture of the loaded language, for numbers and dates.
    /// </summary>
    [Reactive] public CultureInfo Culture { get; set; } = CultureInfo.GetCultureInfo("en");

    /// <summary>
    /// True once a language table has been loaded.
    /// </summary>
    [Reactive] public bool IsLoaded { get; set; }

    /// <summary>
    /// Key based indexer. This class implements a key based string localization
    /// </summary>
    /// <param name="key"></param>
    public string this[string key]
    {
        get
        {
            if (string.IsNullOrEmpty(key))
                return string.Empty;

            // A literal backslash-n in the JSON value becomes a real line break.
            if (_languageValues != null && _languageValues.TryGetValue(key, out var value))
                return value.Replace("\\n", "\n");

            if (_englishLanguageValues != null && _englishLanguageValues.TryGetValue(key, out var englishValue))
                return englishValue.Replace("\\n", "\n");

            // A sentence handed over instead of a key (an exception's message, a free-text
            // subject) is shown as it is: a key never holds white space.
            if (key.Any(char.IsWhiteSpace))
                return key;

            // e.g. Language "fr", key "Save" → "fr:Save".
            return Language + ":" + key;
        }
    }

    /// <summary>
    /// Loads the language from the associated .json language file
    /// </summary>
    /// <param name="language">a two letter language id 'en','fr','es','de'</param>
    public void LoadLanguage(string language)
    {
        var defaultFile = new Uri("avares://CytaVex.Apps.MVVM/Assets/Languages/en.json");
        var langFile = new Uri("avares://CytaVex.Apps.MVVM/Assets/Languages/" + language + ".json");

        // An unknown code loads en.json, but Language is still set to the requested code.
        if (!AssetLoader.Exists(langFile))
            langFile = defaultFile;

        using (var streamReader = new StreamReader(AssetLoader.Open(langFile), System.Text.Encoding.UTF8))
        {
            var data = streamReader.ReadToEnd();
            _languageValues = JsonConvert.DeserializeObject<Dictionary<string, string>>(data);
        }

        // English is loaded once and kept as the fallback table for every later language.
        if (_englishLanguageValues == null)
            using (var streamReader = new StreamReader(AssetLoader.Open(defaultFile), System.Text.Encoding.UTF8))
            {
                var data = streamReader.ReadToEnd();
                _englishLanguageValues = JsonConvert.DeserializeObject<Dictionary<string, string>>(data);
            }

        // Language changes before Invalidate, so refreshed lookups already see the new tables.
        Language = language;
        try { Culture = CultureInfo.GetCultureInfo(language); }
        catch (CultureNotFoundException) { Culture = CultureInfo.GetCultureInfo("en"); }
        IsLoaded = true;
        Invalidate();
    }

    /// <summary>
    /// The pager's line, e.g. "Showing 10 of 42 results".
    /// </summary>
    public string ShowingResultOfResults(int shown, int total) =>
        string.Format(Culture, this["ShowingResultOfResults"], shown, total);

    /// <summary>
    /// Revalidate all strings 
    /// </summary>
    private void Invalidate()
    {
        this.RaisePropertyChanged(IndexerName);
        this.RaisePropertyChanged(IndexerArrayName);

        // Per-key notifications also refresh bindings made to individual keys by property name.
        if (_languageValues != null)
            foreach (var key in _languageValues.Keys)
                this.RaisePropertyChanged(key);

        if (_englishLanguageValues != null)
            foreach (var key in _englishLanguageValues.Keys)
                this.RaisePropertyChanged(key);
    }
}
