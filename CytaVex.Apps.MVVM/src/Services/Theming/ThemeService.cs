using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using CytaVex.Apps.MVVM.Services.Logging;
using Newtonsoft.Json;

namespace CytaVex.Apps.MVVM.Services.Theming;

/// <summary>
/// The colour schemes the user can choose and the one applied. The two built-in schemes are the
/// library's light and dark brush dictionaries, switched through the application's theme
/// variant; a scheme from a module or from a user file lays its own colours over the dictionaries
/// of its family.
/// </summary>
public class ThemeService
{
    public const string LightThemeName = "Light";
    public const string DarkThemeName = "Dark";

    private readonly List<ThemeDefinition> _themes = [];
    private readonly HashSet<string> _overriddenKeys = [];

    public static ThemeService Instance { get; } = new();

    private ThemeService()
    {
        _themes.Add(new ThemeDefinition { Name = LightThemeName, IsDark = false, Colors = ReadBrushes("Light") });
        _themes.Add(new ThemeDefinition { Name = DarkThemeName, IsDark = true, Colors = ReadBrushes("Dark") });
        CurrentTheme = _themes[0];
    }

    /// <summary>
    /// Folder of the user's own schemes, one JSON file each.
    /// </summary>
    public static string UserThemesDirectory { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CytaVex", "Themes");

    public ThemeDefinition CurrentTheme { get; private set; }

    public IReadOnlyList<ThemeDefinition> AvailableThemes => _themes;

    public event EventHandler<ThemeDefinition> ThemeChanged;

    /// <summary>
    /// Adds schemes; one with the name of a known scheme replaces it.
    /// </summary>
    public void RegisterThemes(IEnumerable<ThemeDefinition> themes)
    {
        foreach (var theme in themes ?? [])
        {
            if (string.IsNullOrWhiteSpace(theme?.Name)) continue;
            _themes.RemoveAll(known => string.Equals(known.Name, theme.Name, StringComparison.OrdinalIgnoreCase));
            _themes.Add(theme);
        }
    }

    /// <summary>
    /// Reads the user's schemes; a file that can't be read is logged and skipped.
    /// </summary>
    public void LoadUserThemes()
    {
        if (!Directory.Exists(UserThemesDirectory)) return;

        var themes = new List<ThemeDefinition>();
        foreach (var file in Directory.EnumerateFiles(UserThemesDirectory, "*.json"))
        {
            try
            {
                var theme = JsonConvert.DeserializeObject<ThemeDefinition>(File.ReadAllText(file));
                if (theme is not null)
                {
                    theme.Name ??= Path.GetFileNameWithoutExtension(file);
                    themes.Add(theme);
                }
            }
            catch (Exception exception) when (exception is IOException or JsonException)
            {
                AppLog.Warning(exception, "Theme file {ThemeFile} skipped", file);
            }
        }

        RegisterThemes(themes);
    }

    /// <summary>
    /// Applies the scheme named <paramref name="name"/>; an empty or unknown name applies the light
    /// scheme.
    /// </summary>
    public void ApplyTheme(string name)
    {
        var theme = _themes.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase))
                    ?? _themes[0];
        var family = _themes.First(t => t.Name == (theme.IsDark ? DarkThemeName : LightThemeName));

        var application = global::Avalonia.Application.Current;
        if (application is not null)
        {
            foreach (var key in _overriddenKeys)
                application.Resources.Remove(key);
            _overriddenKeys.Clear();

            application.RequestedThemeVariant = theme.IsDark ? ThemeVariant.Dark : ThemeVariant.Light;
            if (!ReferenceEquals(theme, family))
            {
                foreach (var (key, value) in theme.Colors)
                {
                    if (!Color.TryParse(value, out var color)) continue;
                    application.Resources[key] = new SolidColorBrush(color);
                    _overriddenKeys.Add(key);
                }
            }
        }

        // The scheme's colours over those of its family, so every brush key has a colour.
        var colors = new Dictionary<string, string>(family.Colors);
        foreach (var (key, value) in theme.Colors)
            colors[key] = value;
        CurrentTheme = new ThemeDefinition { Name = theme.Name, IsDark = theme.IsDark, Colors = colors };
        ThemeChanged?.Invoke(this, CurrentTheme);
    }

    /// <summary>
    /// The solid colours of the library's brush dictionary for one family; empty when the
    /// dictionary can't be loaded (no Avalonia runtime yet). Its brushes are made on the UI thread
    /// (the start-up first asks off it).
    /// </summary>
    private static Dictionary<string, string> ReadBrushes(string family)
    {
        if (global::Avalonia.Application.Current is not null && !Dispatcher.UIThread.CheckAccess())
            return Dispatcher.UIThread.Invoke(() => ReadBrushes(family));
        var colors = new Dictionary<string, string>();
        try
        {
            if (AvaloniaXamlLoader.Load(new Uri($"avares://CytaVex.Apps.MVVM/Themes/{family}.axaml")) is not ResourceDictionary dictionary)
                return colors;
            // Entries loaded from XAML are built on first read, so each is read through the
            // dictionary rather than taken from its enumeration.
            foreach (var name in dictionary.Keys.OfType<string>().ToList())
            {
                if (!dictionary.TryGetResource(name, null, out var value)) continue;
                if (value is ISolidColorBrush brush) colors[name] = brush.Color.ToString();
                else if (value is Color color) colors[name] = color.ToString();
            }
        }
        catch (Exception exception)
        {
            AppLog.Warning(exception, "Theme dictionary {Family} could not be read", family);
        }

        return colors;
    }
}
