using System.Globalization;
using Avalonia;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;
using CytaVex.Apps.MVVM.Services.Localization;

namespace CytaVex.Apps.MVVM.Extensions;

/// <summary>
/// <c>{ext:LanguageLocalize Key}</c>: the text of <paramref name="Key"/> in the current language,
/// as a binding to <see cref="LanguageLocalizer"/>'s indexer, so the text follows every
/// <see cref="LanguageLocalizer.LoadLanguage"/>. Built with a binding instead of a key, the key is
/// the bound value (an enum value gives its name).
/// </summary>
public class LanguageLocalizeExtension : MarkupExtension
{
    public LanguageLocalizeExtension()
    {
    }

    public LanguageLocalizeExtension(string key)
    {
        Key = key;
    }

    public LanguageLocalizeExtension(IBinding keyBinding)
    {
        KeyBinding = keyBinding;
    }

    public string Key { get; set; }

    public IBinding KeyBinding { get; set; }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        if (KeyBinding == null)
            return new Binding($"[{Key}]") { Source = LanguageLocalizer.Instance, Mode = BindingMode.OneWay };

        // The key comes from the data context; the second binding only re-runs the lookup when
        // the language changes.
        return new MultiBinding
        {
            Bindings = { KeyBinding, new Binding(nameof(LanguageLocalizer.Language)) { Source = LanguageLocalizer.Instance } },
            Converter = KeyLookup.Instance,
            Mode = BindingMode.OneWay
        };
    }

    private sealed class KeyLookup : IMultiValueConverter
    {
        public static readonly KeyLookup Instance = new();

        public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture)
        {
            var key = values.Count > 0 ? values[0] : null;
            return key == null || key is UnsetValueType ? string.Empty : LanguageLocalizer.Instance[key.ToString()];
        }
    }
}

/// <summary><c>{ext:Localize Key}</c>, the short spelling of <see cref="LanguageLocalizeExtension"/>.</summary>
public class LocalizeExtension : LanguageLocalizeExtension
{
    public LocalizeExtension()
    {
    }

    public LocalizeExtension(string key) : base(key)
    {
    }
}

public static class LocalizeStringExtensions
{
    /// <summary>The text of this key in the current language.</summary>
    public static string Localize(this string key) => LanguageLocalizer.Instance[key];
}
