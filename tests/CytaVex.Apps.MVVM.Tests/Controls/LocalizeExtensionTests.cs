/*
 * Binds a TextBlock through LanguageLocalizeExtension, whose ProvideValue returns a binding, then
 * switches LanguageLocalizer.Instance between languages to check that the text follows. Expected
 * texts are read from the localizer's indexer rather than written out, so the tests do not depend
 * on translation wording. The localizer is a shared singleton, so each test reloads English at the
 * end.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Headless.XUnit;
using CytaVex.Apps.MVVM.Extensions;
using CytaVex.Apps.MVVM.Services.Localization;

namespace CytaVex.Apps.MVVM.Tests.Controls;

/// <summary>{ext:LanguageLocalize Key}: a text follows the language the program loads.</summary>
public class LocalizeExtensionTests
{
    [AvaloniaFact]
    public void Localized_text_changes_when_the_language_changes()
    {
        var localizer = LanguageLocalizer.Instance;
        var text = new TextBlock();
        // ProvideValue is called without a service provider, and its result is cast to IBinding
        // and bound directly.
        text.Bind(TextBlock.TextProperty, (IBinding)new LanguageLocalizeExtension("Cancel").ProvideValue(null!));

        try
        {
            localizer.LoadLanguage("en");
            var english = text.Text;
            localizer.LoadLanguage("fr");

            Assert.Equal(localizer["Cancel"], text.Text);
            // The English text is captured first to show that loading French changed the bound
            // value.
            Assert.NotEqual(english, text.Text);
        }
        finally
        {
            localizer.LoadLanguage("en");
        }
    }

    [AvaloniaFact]
    public void A_key_bound_from_the_data_context_follows_both_the_value_and_the_language()
    {
        var localizer = LanguageLocalizer.Instance;
        var text = new TextBlock { DataContext = "Cancel" };
        // An empty Binding takes the DataContext itself as the key, so the text follows both the
        // key and the language.
        text.Bind(TextBlock.TextProperty, (IBinding)new LanguageLocalizeExtension(new Binding()).ProvideValue(null!));

        try
        {
            localizer.LoadLanguage("fr");
            Assert.Equal(localizer["Cancel"], text.Text);

            text.DataContext = "Save";
            Assert.Equal(localizer["Save"], text.Text);

            localizer.LoadLanguage("en");
            Assert.Equal(localizer["Save"], text.Text);
        }
        finally
        {
            localizer.LoadLanguage("en");
        }
    }
}
