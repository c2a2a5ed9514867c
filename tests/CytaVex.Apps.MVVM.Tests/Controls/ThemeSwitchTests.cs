/*
 * Binds a Border's Background to the "AppCardBrush" resource, switches ThemeService between light
 * and dark, and checks that the resolved colour changes. The light theme is applied again and the
 * window closed in the finally block, because ThemeService.Instance is shared.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using CytaVex.Apps.MVVM.Services.Theming;

namespace CytaVex.Apps.MVVM.Tests.Controls;

/// <summary>The library theme: its brushes follow the theme the user picks (ThemeService.ApplyTheme).</summary>
public class ThemeSwitchTests
{
    [AvaloniaFact]
    public void A_named_brush_changes_with_the_theme_the_user_picks()
    {
        var card = new Border();
        // GetResourceObservable pushes a new value whenever the key resolves differently, so the
        // brush follows a theme switch.
        card[!Border.BackgroundProperty] = card.GetResourceObservable("AppCardBrush").ToBinding();
        var window = new Window { Content = card };
        window.Show();

        try
        {
            ThemeService.Instance.ApplyTheme(ThemeService.LightThemeName);
            var light = ((ISolidColorBrush)card.Background!).Color;
            ThemeService.Instance.ApplyTheme(ThemeService.DarkThemeName);
            var dark = ((ISolidColorBrush)card.Background!).Color;

            Assert.NotEqual(light, dark);
        }
        finally
        {
            ThemeService.Instance.ApplyTheme(ThemeService.LightThemeName);
            window.Close();
        }
    }
}
