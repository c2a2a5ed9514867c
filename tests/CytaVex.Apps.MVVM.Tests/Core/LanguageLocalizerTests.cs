/*
 * Checks the shared localizer singleton: a key is looked up in the loaded language's table, falls
 * back to the English table, and otherwise comes back as the language code, a colon and the key.
 * Each test that switches language restores English in a finally block, because the instance is
 * process-wide and other tests read English texts through it.
 */
using Avalonia.Headless.XUnit;
using CytaVex.Apps.MVVM.Services.Localization;

namespace CytaVex.Apps.MVVM.Tests.Core;

/// <summary>
/// A key is read in the loaded language, then in English, and shows as "language:key" when no
/// table has it.
/// </summary>
public class LanguageLocalizerTests
{
    [AvaloniaFact]
    public void A_key_reads_in_the_loaded_language_and_a_missing_key_names_itself()
    {
        var localizer = LanguageLocalizer.Instance;
        try
        {
            localizer.LoadLanguage("fr");

            Assert.Equal("Annuler", localizer["Cancel"]);
            Assert.Equal("fr", localizer.Culture.TwoLetterISOLanguageName);
            // A key that neither table holds comes back as "fr:" plus the key, so the result names
            // both the language and the missing key.
            Assert.Equal("fr:NoSuchKeyAnywhere", localizer["NoSuchKeyAnywhere"]);
        }
        finally
        {
            localizer.LoadLanguage("en");
        }
    }

    [AvaloniaFact]
    public void A_language_without_a_table_reads_in_English_under_its_own_code()
    {
        var localizer = LanguageLocalizer.Instance;
        try
        {
            localizer.LoadLanguage("de");

            // "de" has no table, yet the lookup still yields the English text, and the next line
            // shows the localizer keeps "de" as its language code.
            Assert.Equal("Cancel", localizer["Cancel"]);
            Assert.Equal("de:NoSuchKeyAnywhere", localizer["NoSuchKeyAnywhere"]);
        }
        finally
        {
            localizer.LoadLanguage("en");
        }
    }

    [AvaloniaFact]
    public void Both_tables_hold_the_same_keys_and_keep_the_placeholders_of_each_text()
    {
        var english = Table("en");
        var french = Table("fr");

        // Sorting both key lists makes the comparison ignore file order, so only a key present in
        // one table alone fails here.
        Assert.Equal(english.Keys.OrderBy(k => k), french.Keys.OrderBy(k => k));
        foreach (var (key, text) in english)
            Assert.True(Placeholders(text).SetEquals(Placeholders(french[key])), key);
    }

    private static Dictionary<string, string> Table(string language)
    {
        // Reads the JSON table straight from the application's assets, without the localizer, so
        // the test sees the files as shipped.
        using var stream = Avalonia.Platform.AssetLoader.Open(
            new Uri($"avares://CytaVex.Apps.MVVM/Assets/Languages/{language}.json"));
        using var reader = new StreamReader(stream);
        return Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(reader.ReadToEnd())!;
    }

    private static HashSet<string> Placeholders(string text) =>
        System.Text.RegularExpressions.Regex.Matches(text, @"\{\d+\}").Select(m => m.Value).ToHashSet();
}
