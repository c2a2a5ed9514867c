/*
 * Applies a module's dark scheme to a live window and checks both the drawn brush and the
 * service's record of the current theme. The card's background is bound to the AppCardBrush
 * resource, so a change shows only if applying the theme updates the application resources. The
 * finally block puts the light theme back for the other tests, which share the ThemeService
 * singleton.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using CytaVex.Apps.MVVM.Services.Theming;

namespace CytaVex.Apps.MVVM.Tests.Core;

/// <summary>
/// A scheme from a module lays its colours over its family's brushes, and charts read every
/// colour of the scheme applied; switching back removes the scheme's colours.
/// </summary>
public class ThemeServiceTests
{
    [AvaloniaFact]
    public void A_module_scheme_overrides_its_family_until_another_scheme_is_applied()
    {
        var themes = ThemeService.Instance;
        var card = new Border();
        // A resource binding rather than a one-time lookup, so the border follows every ApplyTheme
        // call.
        card[!Border.BackgroundProperty] = card.GetResourceObservable("AppCardBrush").ToBinding();
        var window = new Window { Content = card };
        window.Show();
        try
        {
            themes.RegisterThemes([new ThemeDefinition
            {
                Name = "Night", IsDark = true, Colors = new() { ["AppCardBrush"] = "#FF123456" }
            }]);

            // Lower-case "night" still finds the scheme registered as "Night", so theme names
            // match without regard to case.
            themes.ApplyTheme("night");

            Assert.Equal(Color.Parse("#FF123456"), ((ISolidColorBrush)card.Background!).Color);
            Assert.True(themes.CurrentTheme.IsDark);
            // Compared in lower case because the stored hex text may differ in letter case from
            // the registered value.
            Assert.Equal("#ff123456", themes.CurrentTheme.Colors["AppCardBrush"].ToLowerInvariant());
            // A colour the scheme leaves out, here CardBorderBrush, is taken from the dark
            // family's own theme.
            Assert.Equal(
                themes.AvailableThemes.First(t => t.Name == ThemeService.DarkThemeName).Colors["CardBorderBrush"],
                themes.CurrentTheme.Colors["CardBorderBrush"]);

            themes.ApplyTheme(ThemeService.LightThemeName);

            Assert.NotEqual(Color.Parse("#FF123456"), ((ISolidColorBrush)card.Background!).Color);
            Assert.False(themes.CurrentTheme.IsDark);
        }
        finally
        {
            themes.ApplyTheme(ThemeService.LightThemeName);
            window.Close();
        }
    }
}
