using System.Collections;
using System.Text.RegularExpressions;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Media;

namespace CytaVex.Apps.MVVM.Helpers;

/// <summary>
/// Shows a document template's text in a TextBlock with its <c>{{Field}}</c> tags set off:
/// <c>InlineMarkup.Text</c> is the text, <c>InlineMarkup.Names</c> the field names the template
/// knows. A known tag is drawn bold in the accent colour, an unknown one in red.
/// </summary>
public static partial class InlineMarkup
{
    public static readonly AttachedProperty<string> TextProperty =
        AvaloniaProperty.RegisterAttached<TextBlock, string>("Text", typeof(InlineMarkup));

    public static readonly AttachedProperty<IEnumerable> NamesProperty =
        AvaloniaProperty.RegisterAttached<TextBlock, IEnumerable>("Names", typeof(InlineMarkup));

    static InlineMarkup()
    {
        TextProperty.Changed.AddClassHandler<TextBlock>((block, _) => Render(block));
        NamesProperty.Changed.AddClassHandler<TextBlock>((block, _) => Render(block));
    }

    public static string GetText(TextBlock block) => block.GetValue(TextProperty);

    public static void SetText(TextBlock block, string value) => block.SetValue(TextProperty, value);

    public static IEnumerable GetNames(TextBlock block) => block.GetValue(NamesProperty);

    public static void SetNames(TextBlock block, IEnumerable value) => block.SetValue(NamesProperty, value);

    [GeneratedRegex(@"\{\{\s*([^{}]+?)\s*\}\}")]
    private static partial Regex Tag();

    private static void Render(TextBlock block)
    {
        var text = GetText(block) ?? string.Empty;
        var names = new HashSet<string>((GetNames(block) ?? Array.Empty<string>()).Cast<object>().Select(n => n?.ToString()), StringComparer.OrdinalIgnoreCase);
        var inlines = new InlineCollection();
        var at = 0;
        foreach (Match match in Tag().Matches(text))
        {
            if (match.Index > at)
                inlines.Add(new Run(text[at..match.Index]));
            var tag = new Run(match.Value) { FontWeight = FontWeight.SemiBold };
            tag.Bind(TextElement.ForegroundProperty, block.GetResourceObservable(names.Contains(match.Groups[1].Value) ? "BlueBrush" : "RedBrush"));
            inlines.Add(tag);
            at = match.Index + match.Length;
        }
        if (at < text.Length)
            inlines.Add(new Run(text[at..]));
        block.Inlines = inlines;
    }
}
