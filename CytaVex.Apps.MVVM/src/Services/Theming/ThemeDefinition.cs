namespace CytaVex.Apps.MVVM.Services.Theming;

/// <summary>
/// A colour scheme: its name, whether it belongs to the dark family, and its colours by brush key
/// ("CardBorderBrush" → "#E3E6EB").
/// </summary>
public class ThemeDefinition
{
    public string Name { get; set; }

    public bool IsDark { get; set; }

    public Dictionary<string, string> Colors { get; set; } = new();
}
