using Avalonia;
using Avalonia.Headless;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.ReactiveUI;
using Avalonia.Themes.Fluent;

[assembly: AvaloniaTestApplication(typeof(CytaVex.Apps.MVVM.Tests.TestApp))]
// Tests switch the shared language (and with it the number and date culture): one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CytaVex.Apps.MVVM.Tests;

/// <summary>
/// A headless application set up as the program sets up App (ReactiveUI, the Fluent theme, then the
/// library's theme with its brushes, spacing, icons and control templates).
/// </summary>
public class TestApp : Application
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<TestApp>().UseReactiveUI().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    public override void Initialize()
    {
        Styles.Add(new FluentTheme());
        Styles.Add(new StyleInclude(new Uri("avares://CytaVex.Apps.MVVM/")) { Source = new Uri("avares://CytaVex.Apps.MVVM/Themes/Controls.axaml") });
    }
}
