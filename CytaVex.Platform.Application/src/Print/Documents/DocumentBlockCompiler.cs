using System.Text;
using System.Text.Json;

namespace CytaVex.Print.Documents;

/// <summary>
/// Turns blocks into the template body the renderer reads, and blocks to and from the JSON stored
/// beside it. The markup of headings, paragraphs, fields and signatures is the one
/// <see cref="DocumentBlockReader"/> recognises, so reading a compiled body gives the blocks back.
/// </summary>
public static class DocumentBlockCompiler
{
    /// <summary>
    /// One chunk per block, separated by a blank line (where the reader splits chunks).
    /// </summary>
    public static string Compile(IReadOnlyList<DocumentBlock> blocks) =>
        string.Join("\n\n", (blocks ?? []).Select(Compile));

    public static string Serialize(IReadOnlyList<DocumentBlock> blocks) =>
        JsonSerializer.Serialize((blocks ?? []).ToList());

    /// <summary>
    /// Null when nothing is stored or the text is not a block list, so the caller falls back to
    /// reading the body.
    /// </summary>
    public static IReadOnlyList<DocumentBlock> Deserialize(string json)
    {
        if (string.IsNullOrWhiteSpace(json)) return null;
        try
        {
            return JsonSerializer.Deserialize<List<DocumentBlock>>(json);
        }
        catch (JsonException)
        {
            return null;
        }
        catch (NotSupportedException)
        {
            return null;
        }
    }

    private static string Compile(DocumentBlock block) => block switch
    {
        HeadingBlock heading => $"<div class=\"kind{Align(heading.Align)}\">{Inline(heading.Text)}</div>",
        ParagraphBlock paragraph =>
            $"<p class=\"{(paragraph.Muted ? "muted" : string.Empty)}{Align(paragraph.Align)}\">{Inline(paragraph.Text)}</p>",
        FieldsBlock fields => Fields(fields),
        TableBlock table => Table(table),
        ImageBlock image =>
            $"<div class=\"image{Align(image.Align)}\"><img src=\"{{{{ images.{image.Name} }}}}\" style=\"max-height: {image.MaxHeight}px\"></div>",
        SpacerBlock spacer => $"<div class=\"spacer\" style=\"height: {spacer.Height}px\"></div>",
        PageBreakBlock => "<div class=\"page-break\"></div>",
        SignatureBlock signature => Signatures(signature),
        RawBlock raw => raw.Liquid ?? string.Empty,
        _ => string.Empty,
    };

    private static string Align(BlockAlign align) => align switch
    {
        BlockAlign.Center => " center",
        BlockAlign.Right => " right",
        _ => string.Empty,
    };

    private static string Inline(string text) => DocumentInlineMarkup.ToHtml(text ?? string.Empty);

    private static string Fields(FieldsBlock fields)
    {
        var html = new StringBuilder("<table>");
        foreach (var row in fields.Rows ?? [])
        {
            html.Append("\n<tr><td class=\"k\">").Append(Inline(row.Label))
                .Append("</td><td class=\"v\">").Append(Inline(row.Value)).Append("</td></tr>");
        }
        return html.Append("\n</table>").ToString();
    }

    /// <summary>
    /// A single caption signs on the right: an empty place (&amp;nbsp;) stands on its left.
    /// </summary>
    private static string Signatures(SignatureBlock signature)
    {
        var captions = signature.Captions ?? [];
        var html = new StringBuilder("<div class=\"signatures\">");
        if (captions.Count == 1) html.Append("<div>&nbsp;</div>");
        foreach (var caption in captions)
            html.Append("<div>").Append(Inline(caption)).Append("</div>");
        return html.Append("</div>").ToString();
    }

    private static string Table(TableBlock table)
    {
        var html = new StringBuilder("<table class=\"grid\">\n<tr>");
        foreach (var header in table.Headers ?? [])
            html.Append("<th>").Append(Inline(header)).Append("</th>");
        html.Append("</tr>");
        var repeats = !string.IsNullOrWhiteSpace(table.RepeatOver);
        if (repeats)
            html.Append("\n{% for ").Append(string.IsNullOrWhiteSpace(table.RowAlias) ? "line" : table.RowAlias.Trim())
                .Append(" in ").Append(table.RepeatOver.Trim()).Append(" %}");
        foreach (var row in table.Rows ?? [])
        {
            html.Append("\n<tr>");
            foreach (var cell in row ?? [])
                html.Append("<td>").Append(Inline(cell)).Append("</td>");
            html.Append("</tr>");
        }
        if (repeats) html.Append("\n{% endfor %}");
        return html.Append("\n</table>").ToString();
    }
}
