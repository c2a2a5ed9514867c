/*
 * Checks that a whole sentence passed as a key comes back unchanged while French is loaded, in
 * English or in French, while a key-like name found in no table still yields the "fr:" form.
 */
using Avalonia.Headless.XUnit;
using CytaVex.Apps.MVVM.Services.Localization;

namespace CytaVex.Apps.MVVM.Tests.Core;

/// <summary>A sentence handed to the localizer in place of a key is shown as it is.</summary>
public class SentenceLocalizingTests
{
    [AvaloniaFact]
    public void An_exception_message_shows_as_written_and_a_missing_key_still_names_itself()
    {
        var localizer = LanguageLocalizer.Instance;
        try
        {
            localizer.LoadLanguage("fr");

            Assert.Equal("A journal entry needs at least two lines.", localizer["A journal entry needs at least two lines."]);
            Assert.Equal("Un refus doit porter un motif (RG-4).", localizer["Un refus doit porter un motif (RG-4)."]);
            Assert.Equal("fr:NoSuchKeyAnywhere", localizer["NoSuchKeyAnywhere"]);
        }
        finally
        {
            localizer.LoadLanguage("en");
        }
    }
}
