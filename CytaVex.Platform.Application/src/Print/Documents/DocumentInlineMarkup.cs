/*
 * Parses a small inline markup of `{{ token }}`, `**bold**` and `*italic*` into spans, then
 * renders those spans as HTML or lists the tokens they contain. Parse scans left to right and
 * gathers plain characters in a buffer. That buffer is flushed into a Text span before each token
 * or emphasis run and once more at the end. Emphasis text is parsed again into Children. ToHtml
 * re-parses each emphasis span's raw Text itself.
 */
using System.Text;

namespace CytaVex.Print.Documents;

public enum InlineKind
{
    /// <summary>Plain text, emitted as written.</summary>
    Text,
    Bold,
    Italic,
    /// <summary>A <c>{{ token }}</c> that resolves to a value.</summary>
    Token
}

/// <summary>
/// One run of inline markup. Bold and italic carry the text between their markers in <see cref="Text"/> and its
/// parsed runs in <see cref="Children"/>.
/// </summary>
public sealed record InlineSpan(InlineKind Kind, string Text, IReadOnlyList<InlineSpan> Children = null);

public static class DocumentInlineMarkup
{
    public static IReadOnlyList<InlineSpan> Parse(string text)
    {
        text ??= string.Empty;
        var spans = new List<InlineSpan>();
        var literal = new StringBuilder();

        // Emits the pending plain characters as one Text span, so adjacent literals never split
        // into several spans.
        void Flush()
        {
            if (literal.Length > 0)
            {
                spans.Add(new InlineSpan(InlineKind.Text, literal.ToString()));
                literal.Clear();
            }
        }

        int index = 0;

        while (index < text.Length)
        {
            if (text[index] == '{' && index + 1 < text.Length && text[index + 1] == '{')
            {
                var end = text.IndexOf("}}", index + 2, StringComparison.Ordinal);
                // A `{{` with no closing `}}` falls through and is kept as literal text, so
                // `"{{name"` yields one Text span.
                if (end > 0)
                {
                    Flush();
                    // Trimming turns `{{ name }}` into the token `name`.
                    spans.Add(new InlineSpan(InlineKind.Token, text[(index + 2)..end].Trim()));
                    index = end + 2;
                    continue;
                }
            }

            if (text[index] == '*')
            {
                var doubled = index + 1 < text.Length && text[index + 1] == '*';
                var marker = doubled ? "**" : "*";
                var end = text.IndexOf(marker, index + marker.Length, StringComparison.Ordinal);

                // The marker must enclose at least one character. `"a*b*c"` gives Text `a`, Italic
                // `b`, Text `c`. A lone `*` or an unclosed one becomes literal text.
                if (end > index + marker.Length)
                {
                    Flush();
                    var inner = text[(index + marker.Length)..end];
                    spans.Add(new InlineSpan(doubled ? InlineKind.Bold : InlineKind.Italic, inner, Parse(inner)));
                    index = end + marker.Length;
                    continue;
                }
            }

            literal.Append(text[index]);
            index++;
        }

        Flush();

        return spans;
    }

    public static string ToHtml(string text)
    {
        var html = new StringBuilder();

        foreach (var span in Parse(text))
        {
            switch (span.Kind)
            {
                case InlineKind.Bold:
                    html.Append("<strong>").Append(ToHtml(span.Text)).Append("</strong>");
                    break;
                case InlineKind.Italic:
                    html.Append("<em>").Append(ToHtml(span.Text)).Append("</em>");
                    break;
                case InlineKind.Token:
                    // Tokens are written back unescaped with single spaces, for a later template
                    // step to resolve.
                    html.Append("{{ ").Append(span.Text).Append(" }}");
                    break;
                default:
                    // Only plain text is escaped, so markup produced above survives.
                    html.Append(Escape(span.Text));
                    break;
            }
        }

        return html.ToString();
    }

    public static IEnumerable<string> Tokens(string text)
    {
        foreach (var span in Parse(text))
        {
            if (span.Kind == InlineKind.Token)
            {
                yield return span.Text;
            }

            // Text and Token spans have null Children. Only top-level spans and their direct
            // children are checked for tokens.
            foreach (var child in span.Children ?? Array.Empty<InlineSpan>())
            {
                if (child.Kind == InlineKind.Token)
                {
                    yield return child.Text;
                }
            }
        }
    }

    /// <summary>
    /// Ampersand first: escaping it after the angle brackets would turn the ampersands just produced back into
    /// <c>&amp;amp;lt;</c>. A <c>{{ token }}</c> survives this because braces are not escaped at all.
    /// </summary>
    private static string Escape(string value)
        => value.Replace("&", "&amp;", StringComparison.Ordinal)
            .Replace("<", "&lt;", StringComparison.Ordinal)
            .Replace(">", "&gt;", StringComparison.Ordinal)
            .Replace("\n", "<br>", StringComparison.Ordinal);
}
